using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    // Makes a recast free: Save records the spell's charge state, Keep hands back a consumed charge,
    // and Restore puts back the saved regeneration stamp on the server.
    internal class FreeRecast
    {
        private int charges;
        private double regenStart;
        private int regenCharges;
        private bool keep;

        public void Save(Spell s)
        {
            // Clearing keep means a Keep from an earlier cast can't reach Restore. A null spell
            // leaves the old saved values.
            keep = false;
            if (s == null)
            {
                return;
            }
            charges = s.currentCharges;
            regenStart = s.regenerationStartTime;
            regenCharges = s.chargesAtRegenStart;
        }

        public void Keep(Spell s)
        {
            keep = true;
            // This only raises charges and never lowers them.
            if (s != null && s.currentCharges < charges)
            {
                s.SetCurrentCharges(charges);
            }
        }

        public void Restore(Spell s)
        {
            // Restore acts once per Keep. The flag is cleared even when nothing is written.
            if (!keep)
            {
                return;
            }
            keep = false;
            if (s == null || !NetworkServer.active)
            {
                return;
            }
            try
            {
                s.NetworkregenerationStartTime = regenStart;
                s.NetworkchargesAtRegenStart = regenCharges;
            }
            catch (System.Exception)
            {
            }
        }
    }
}
