/*
 * Cast sends a charge message at once and, after the charge time, re-reads the caster's aim. It
 * then cuts the line at the first wall, damages along it and sends a beam message. Effect decodes
 * both messages, drawing the gathering charge and the beam and shaking the camera only for the
 * caster. The two subclasses map configuration values and message codes onto the abstract
 * properties.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The shared part of Vegeta's beams: the charge, the line traced from the aim once the
    // charge is done, and the packing of the effect's data into the message.
    //
    // Galick Gun and Final Flash below only supply their settings.
    public abstract class VegetaBeamSpell : GokuKitSpell
    {
        protected abstract float Charge { get; }
        protected abstract float Range { get; }
        protected abstract float Width { get; }
        protected abstract int EnemyDamage { get; }
        protected abstract int PlayerDamage { get; }
        protected abstract int PropDamage { get; }
        protected abstract int ChargeCode { get; }
        protected abstract int BeamCode { get; }
        protected abstract bool Big { get; }

        protected override void Cast()
        {
            // The charge is held to 0–5 s, the range to 3–100 m and the width to 0.2–5 m.
            float charge = Mathf.Clamp(Charge, 0f, 5f);
            float range = Mathf.Clamp(Range, 3f, 100f);
            float width = Mathf.Clamp(Width, 0.2f, 5f);

            // x carries the charge time and y the caster's netId, both read back by Effect.
            Send(ChargeCode, casterPawn.transform.position, new Quaternion(charge, casterPawn.netId, 0f, 0f));

            // The caster and identity are copied to locals so the delayed code uses the ones from
            // cast time.
            Pawn caster = casterPawn;
            NetworkIdentity id = NetworkcasterIdentity;
            GokuKit.Later(charge, () =>
            {
                // A caster who died or is gone when the charge ends fires nothing and gets no
                // refund.
                if (caster == null || caster.IsDead)
                {
                    return;
                }
                Vector3 toe, look;
                // The aim is read again here, so the beam goes where the caster points when the
                // charge ends.
                PokeAim.Get(caster, out toe, out look);

                // A wall across the line ends the beam at the wall.
                Vector3 end = GokuKit.BeamEnd(toe, look, range, width * 0.3f, caster.transform);
                // The hit line starts 0.4 m out with a radius of half the width, while the wall
                // probe used 0.3 × width. Enemy and player damage go through Scaled but prop
                // damage does not, and the push is 14 for the big beam and 7 otherwise.
                int hit = GokuKit.HitLine(id, toe + look * 0.4f, end, width * 0.5f,
                    GokuKit.Scaled(EnemyDamage, caster, "Vegeta"), GokuKit.Scaled(PlayerDamage, caster, "Vegeta"), PropDamage,
                    Big ? 14f : 7f, null);

                Vector3 tip, start;
                start = PokeAim.WandTip(this, out tip) ? tip : toe;
                // w packs netId × 100 + width in tenths, so netId 7 and width 1.5 give 715. Effect
                // splits that into caster 7 and width 1.5, and since the width is at most 5, the
                // tenths stay under 100.
                Send(BeamCode, end, new Quaternion(start.x, start.y, start.z,
                    caster.netId * 100f + Mathf.Round(width * 10f)));
                Plugin.Log.LogInfo(System.String.Format("{0}: {1} hit.", Label, hit));
            });
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code == ChargeCode)
            {
                VegetaFx.Gather(Named(q.y), q.x, Big);
                return true;
            }
            if (code == BeamCode)
            {
                float packed = q.w;
                float caster = Mathf.Floor(packed / 100f);
                float width = (packed - caster * 100f) / 10f;
                Vector3 start = PokeAim.StartPoint(this, new Vector3(q.x, q.y, q.z));
                VegetaFx.Beam(start, position, Mathf.Max(0.2f, width), Big);
                Fx.PlaySound(Impact, position);
                Pawn pawn = Named(caster);
                // Only the caster's own client shakes, harder for the big beam.
                if (pawn != null && pawn.isLocalPlayer)
                {
                    Fx.Shake(start, 5f, Big ? 0.7f : 0.3f);
                }
                return true;
            }
            return false;
        }
    }

    // Vegeta: Galick Gun. The quick, narrow beam.
    public class VegetaGalickSpell : VegetaBeamSpell
    {
        protected override string Label => "Galick Gun";
        protected override float Charge => Cfg.VegetaGalickChargeSeconds.Value;
        protected override float Range => Cfg.VegetaGalickRange.Value;
        protected override float Width => Cfg.VegetaGalickWidth.Value;
        protected override int EnemyDamage => Mathf.Max(0, Cfg.VegetaGalickEnemyDamage.Value);
        protected override int PlayerDamage => Mathf.Max(0, Cfg.VegetaGalickPlayerDamage.Value);
        protected override int PropDamage => Mathf.Max(0, Cfg.VegetaGalickPropDamage.Value);
        protected override int ChargeCode => Fx.VegetaGalickChargeCode;
        protected override int BeamCode => Fx.VegetaGalickBeamCode;
        protected override bool Big => false;
    }

    // Vegeta: Final Flash. The big beam, with the harder push and the stronger shake.
    public class VegetaFinalFlashSpell : VegetaBeamSpell
    {
        protected override string Label => "Final Flash";
        protected override float Charge => Cfg.VegetaFinalFlashChargeSeconds.Value;
        protected override float Range => Cfg.VegetaFinalFlashRange.Value;
        protected override float Width => Cfg.VegetaFinalFlashWidth.Value;
        protected override int EnemyDamage => Mathf.Max(0, Cfg.VegetaFinalFlashEnemyDamage.Value);
        protected override int PlayerDamage => Mathf.Max(0, Cfg.VegetaFinalFlashPlayerDamage.Value);
        protected override int PropDamage => Mathf.Max(0, Cfg.VegetaFinalFlashPropDamage.Value);
        protected override int ChargeCode => Fx.VegetaFlashChargeCode;
        protected override int BeamCode => Fx.VegetaFlashBeamCode;
        protected override bool Big => true;
    }
}
