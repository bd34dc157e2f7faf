// Stand-in for the game (see README.md): the game's own spells that the plug-in names or clones,
// and the voice spell a wand casts through. Each does plain, real work on what is in front of the
// caster and reports it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FMODUnity;
using Mirror;
using StandIn;
using UnityEngine;

namespace YAPYAP
{
    /// <summary>Helpers the game's spells share: who stands in front of the caster.</summary>
    internal static class SpellTargets
    {
        /// <summary>Live monsters within range and inside the aim cone, nearest first.</summary>
        public static List<NpcBehaviour> NpcsAhead(Vector3 origin, Vector3 dir, float range, float coneDegrees)
        {
            var found = new List<NpcBehaviour>();
            foreach (NpcBehaviour npc in UnityEngine.Object.FindObjectsByType<NpcBehaviour>(FindObjectsSortMode.None))
            {
                if (npc == null || npc.IsKilled) continue;
                Vector3 to = npc.CenterPosition - origin;
                if (to.magnitude > range) continue;
                if (to.sqrMagnitude > 0.0001f && Vector3.Angle(dir, to) > coneDegrees) continue;
                found.Add(npc);
            }
            found.Sort((a, b) => (a.CenterPosition - origin).sqrMagnitude.CompareTo((b.CenterPosition - origin).sqrMagnitude));
            return found;
        }

        public static List<NetworkPhysicsPropDestroy> PropsAhead(Vector3 origin, Vector3 dir, float range, float coneDegrees)
        {
            var found = new List<NetworkPhysicsPropDestroy>();
            foreach (NetworkPhysicsPropDestroy p in UnityEngine.Object.FindObjectsByType<NetworkPhysicsPropDestroy>(FindObjectsSortMode.None))
            {
                if (p == null || p.isDestroyed) continue;
                Vector3 to = p.transform.position - origin;
                if (to.magnitude > range) continue;
                if (to.sqrMagnitude > 0.0001f && Vector3.Angle(dir, to) > coneDegrees) continue;
                found.Add(p);
            }
            return found;
        }

        public static Pawn PawnAhead(Pawn caster, Vector3 origin, Vector3 dir, float range, float coneDegrees)
        {
            Pawn best = null;
            float bestDist = float.MaxValue;
            foreach (Pawn p in UnityEngine.Object.FindObjectsByType<Pawn>(FindObjectsSortMode.None))
            {
                if (p == null || p == caster) continue;
                Vector3 to = p.CenterPosition - origin;
                float d = to.magnitude;
                if (d > range || d >= bestDist) continue;
                if (to.sqrMagnitude > 0.0001f && Vector3.Angle(dir, to) > coneDegrees) continue;
                best = p;
                bestDist = d;
            }
            return best;
        }
    }

    /// <summary>A wind blast: pushes and hurts what is in front of the caster.</summary>
    public class PushSpell : Spell
    {
        public float range = 8f;
        public float force = 12f;
        public int damage = 10;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active) return;
            Aim(out Vector3 origin, out Vector3 dir);
            foreach (NpcBehaviour npc in SpellTargets.NpcsAhead(origin, dir, range, 30f))
            {
                npc.OnHit(damage, dir, false, NetworkcasterIdentity);
                npc.AddForce(dir * force);
            }
            foreach (NetworkPhysicsPropDestroy prop in SpellTargets.PropsAhead(origin, dir, range, 30f))
                prop.ApplyDamage(damage, dir * force, NetworkcasterIdentity);
            RpcPlayEffect(SpellEffectType.Cast, origin, Quaternion.LookRotation(dir));
        }
    }

    /// <summary>Spawns a tornado that drifts forward.</summary>
    public class TornadoSpell : Spell
    {
        public float speed = 3f;
        public float lifetime = 6f;
        protected List<ProjectileTornado> activeSpawnedObjects = new List<ProjectileTornado>();

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active) return;
            Aim(out Vector3 origin, out Vector3 dir);
            activeSpawnedObjects.RemoveAll(t => t == null);
            // The tornado the spell's data names (the game's tornado prefab), else a bare one.
            GameObject go = spellData != null && spellData.objectToSpawnPrefab != null
                ? UnityEngine.Object.Instantiate(spellData.objectToSpawnPrefab) : new GameObject("Tornado");
            go.SetActive(true);
            go.transform.position = origin + dir * 1.5f;
            ProjectileTornado tornado = go.GetComponent<ProjectileTornado>() ?? go.AddComponent<ProjectileTornado>();
            tornado.Caster = NetworkcasterIdentity;
            tornado.spellData = spellData;
            tornado.ttl = lifetime;
            tornado.velocity = new Vector3(dir.x, 0f, dir.z).normalized * speed;
            if (go.GetComponent<NetworkIdentity>() == null) go.AddComponent<NetworkIdentity>();
            NetworkServer.Spawn(go);
            activeSpawnedObjects.Add(tornado);
            RpcPlayEffect(SpellEffectType.Spawn, go.transform.position, Quaternion.identity);
        }
    }

    /// <summary>Lifts the caster for a while.</summary>
    public class UpdraftSpell : Spell
    {
        public float duration = 5f;
        public float lift = 6f;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            casterPawn.SvAddExternalImpulse(Vector3.up * lift);
            RpcPlayEffect(SpellEffectType.Cast, casterPawn.transform.position, Quaternion.identity);
        }
    }

    /// <summary>Lays a mine where the caster aims; it explodes on the monsters near it.</summary>
    public class MineSpell : Spell
    {
        public GameObject ExplosionVfxPrefab;
        public EventReference ExplosionSfx;
        public float radius = 3f;
        public int damage = 40;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active) return;
            Aim(out Vector3 origin, out Vector3 dir);
            Vector3 at = origin + dir * 4f;
            foreach (NpcBehaviour npc in SpellTargets.NpcsAhead(at, dir, radius, 180f))
                npc.OnHit(damage, (npc.CenterPosition - at).normalized, true, NetworkcasterIdentity);
            RpcPlayEffect(SpellEffectType.Impact, at, Quaternion.identity);
        }
    }

    /// <summary>Locks the monster or player in front of the caster in place.</summary>
    public class LockSpell : Spell
    {
        public StatusSO statusLockedSO;
        public float lockDuration = 3f;
        public float range = 10f;

        protected override void Awake()
        {
            if (statusLockedSO == null) statusLockedSO = StatusSO.Create<StatusLocked>("Locked", lockDuration);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active) return;
            Aim(out Vector3 origin, out Vector3 dir);
            List<NpcBehaviour> npcs = SpellTargets.NpcsAhead(origin, dir, range, 20f);
            if (npcs.Count > 0)
            {
                ProcessNpcLock(npcs[0].netIdentity, npcs[0]);
                RpcPlayEffect(SpellEffectType.Impact, npcs[0].CenterPosition, Quaternion.identity);
                return;
            }
            Pawn p = SpellTargets.PawnAhead(casterPawn, origin, dir, range, 20f);
            if (p != null && p.PawnStatus != null)
            {
                p.PawnStatus.AddStatus(statusLockedSO, lockDuration, 1f);
                RpcPlayEffect(SpellEffectType.Impact, p.CenterPosition, Quaternion.identity);
            }
        }

        /// <summary>Locks a monster in place for lockDuration seconds (server side).</summary>
        protected void ProcessNpcLock(NetworkIdentity id, NpcBehaviour npc)
        {
            if (npc == null || npc.IsKilled) return;
            NpcToggler toggler = npc.npcToggler != null ? npc.npcToggler : npc.GetComponent<NpcToggler>();
            if (toggler == null) { npc.OnHit(0, Vector3.zero, true, NetworkcasterIdentity); return; }
            toggler.RpcLockNpc();
            StartCoroutine(Unlock(toggler, lockDuration));
        }

        private static System.Collections.IEnumerator Unlock(NpcToggler toggler, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (toggler != null) toggler.RpcUnlockNpc();
        }
    }

    /// <summary>Swaps places with the monster or player the caster aims at.</summary>
    public class SwapSpell : Spell
    {
        public EventReference swapSfx;
        public float range = 20f;
        public ParticleSystem[] swapParticles = new ParticleSystem[0];
        public GameObject swapStartVFX;
        public GameObject swapEndVFX;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            Aim(out Vector3 origin, out Vector3 dir);
            Transform other = null;
            NetworkIdentity otherId = null;
            List<NpcBehaviour> npcs = SpellTargets.NpcsAhead(origin, dir, range, 15f);
            if (npcs.Count > 0) { other = npcs[0].transform; otherId = npcs[0].netIdentity; }
            else
            {
                Pawn p = SpellTargets.PawnAhead(casterPawn, origin, dir, range, 15f);
                if (p != null) { other = p.transform; otherId = p.netIdentity; }
            }
            if (other == null) return;
            Vector3 mine = casterPawn.transform.position;
            Vector3 theirs = other.position;
            casterPawn.SvTeleport(theirs, true, true);
            other.position = mine;
            RpcSpawnSwapVfx(mine, theirs, otherId);
        }

        /// <summary>
        /// In this stub the ClientRpc wrapper calls its body at once on this same object, on the
        /// server. Mirror's woven wrapper instead sends a message, and the body runs on each
        /// client. Here the swap effect is only reported where the spell was cast.
        /// </summary>
        [ClientRpc]
        public void RpcSpawnSwapVfx(Vector3 playerPos, Vector3 objectPos, NetworkIdentity target)
        {
            UserCode_RpcSpawnSwapVfx__Vector3__Vector3__NetworkIdentity(playerPos, objectPos, target);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UserCode_RpcSpawnSwapVfx__Vector3__Vector3__NetworkIdentity(Vector3 playerPos, Vector3 objectPos, NetworkIdentity target)
        {
            Report.Say("effect", Describe() + ": swap between " + playerPos + " and " + objectPos);
        }
    }

    /// <summary>Draws the way from the caster to the level's exit.</summary>
    public class GuidanceSpell : Spell
    {
        public LineRenderer lineRenderer;
        public float lineDuration = 8f;

        /// <summary>Where the way leads; the level sets it.</summary>
        public static Vector3 ExitPoint = new Vector3(0f, 0f, 30f);

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active) return;
            Transform caster = casterPawn != null ? casterPawn.transform : transform;
            DungeonGameplay gameplay = DungeonGameplay.Instance;
            if (gameplay != null && gameplay.TryGetGuidancePath(caster,
                    new[] { new DungeonGameplay.RoomGuidance("ExtractionRoom", r => true) }, out Vector3[] path, 5f))
            {
                RpcShowGuidanceLine(path, lineDuration);
                return;
            }
            Vector3 from = caster.position;
            int steps = Mathf.Max(2, Mathf.CeilToInt(Vector3.Distance(from, ExitPoint) / 5f) + 1);
            Vector3[] points = new Vector3[steps];
            for (int i = 0; i < steps; i++) points[i] = Vector3.Lerp(from, ExitPoint, i / (float)(steps - 1));
            RpcShowGuidanceLine(points, lineDuration);
        }

        /// <summary>
        /// As with the swap effect, this stub runs the guidance line's body at once on the server's
        /// own object. It sends nothing, unlike Mirror's woven ClientRpc, whose body runs on each
        /// client. So lineRenderer is only set on this instance.
        /// </summary>
        [ClientRpc]
        public void RpcShowGuidanceLine(Vector3[] points, float duration)
        {
            UserCode_RpcShowGuidanceLine__Vector3Array__Single(points, duration);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UserCode_RpcShowGuidanceLine__Vector3Array__Single(Vector3[] points, float duration)
        {
            if (lineRenderer != null && points != null)
            {
                lineRenderer.positionCount = points.Length;
                lineRenderer.SetPositions(points);
            }
            Report.Say("effect", Describe() + ": guidance line of " + (points != null ? points.Length : 0) + " points for " + duration + "s");
        }
    }

    /// <summary>Brings a fallen player back.</summary>
    public class ReviveSpell : Spell
    {
        public GameObject reviveVFX;
        public EventReference reviveSfx;
        public GameObject chantVFX;
        public float maxDistance = 12f;
        public float sphereCastRadius = 1f;
        public LayerMask targetLayer = -1;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            Aim(out Vector3 origin, out Vector3 dir);
            foreach (Pawn p in UnityEngine.Object.FindObjectsByType<Pawn>(FindObjectsSortMode.None))
            {
                if (p == casterPawn || !p.IsDead || Vector3.Distance(p.transform.position, origin) > maxDistance) continue;
                p.Hurtbox.SvDoRevive();
                RpcPlayEffect(SpellEffectType.Impact, p.CenterPosition, Quaternion.identity);
                return;
            }
        }
    }

    /// <summary>A fairy that heals the caster.</summary>
    public class HealFlySpell : Spell
    {
        public GameObject healVFX;
        public EventReference healSfx;
        public int heal = 25;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null || casterPawn.Hurtbox == null) return;
            casterPawn.Hurtbox.SvApplyHeal(heal);
            RpcPlayEffect(SpellEffectType.Impact, casterPawn.CenterPosition, Quaternion.identity);
        }
    }

    /// <summary>Turns the caster into a look-alike of an ally (a puff of smoke).</summary>
    public class MimicAllySpell : Spell
    {
        public GameObject mimicVFX;
    }

    /// <summary>Spawns a decoy that monsters chase.</summary>
    public class AIDecoySpell : Spell
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || spellData == null || spellData.objectToSpawnPrefab == null) return;
            Aim(out Vector3 origin, out Vector3 dir);
            GameObject decoy = UnityEngine.Object.Instantiate(spellData.objectToSpawnPrefab, origin + dir * 2f, Quaternion.identity);
            decoy.SetActive(true);
            if (decoy.GetComponent<NetworkIdentity>() != null) NetworkServer.Spawn(decoy);
            RpcPlayEffect(SpellEffectType.Spawn, decoy.transform.position, Quaternion.identity);
        }
    }

    /// <summary>Sends the caster's sight ahead (a scout).</summary>
    public class ScoutSpell : Spell
    {
        public Material scoutMaterial;
        public GameObject mindControlVFX;
        public EventReference mindControlSfx;
        public EventReference mindControlReleaseSfx;
    }

    /// <summary>One of the game's plain spells (a bolt, a shield, a light...): hurts the first
    /// monster in the aim, or, with no damage, plays its effect on the caster.</summary>
    public class EffectSpell : Spell
    {
        public int damage = 15;
        public float range = 15f;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active) return;
            Aim(out Vector3 origin, out Vector3 dir);
            if (damage > 0)
            {
                List<NpcBehaviour> npcs = SpellTargets.NpcsAhead(origin, dir, range, 15f);
                if (npcs.Count > 0)
                {
                    npcs[0].OnHit(damage, dir, false, NetworkcasterIdentity);
                    RpcPlayEffect(SpellEffectType.Impact, npcs[0].CenterPosition, Quaternion.identity);
                    return;
                }
            }
            RpcPlayEffect(SpellEffectType.Cast, origin, Quaternion.identity);
        }
    }

    /// <summary>
    /// The spell a voice wand holds: its list of spells, cast by saying their words. What was heard
    /// is kept (cachedWords) until a spell's words are found in it.
    /// </summary>
    public class VoiceSpell : Spell
    {
        public Spell[] spells = new Spell[0];
        public List<Spell> sortedSpells = new List<Spell>();
        public List<string> cachedWords = new List<string>();
        public Renderer activeEffectRenderer;
        /// <summary>How long a spell that isn't instant keeps being cast.</summary>
        public float channelSeconds = 1.5f;

        private Spell[] sortedFrom;
        private Spell channelling;
        private float channelEnd;

        /// <summary>The voice wand's caster casts its spells too.</summary>
        public override void Initialize(NetworkIdentity caster)
        {
            base.Initialize(caster);
            foreach (Spell s in spells) if (s != null) s.Initialize(caster);
        }

        public override bool IsInstantCast => true;

        /// <summary>The held spells, the longest phrases first so a longer phrase wins over a part of it.</summary>
        public void SortSpells()
        {
            sortedFrom = spells;
            sortedSpells = new List<Spell>();
            if (spells != null) foreach (Spell s in spells) if (s != null) sortedSpells.Add(s);
            VoiceManager vm = VoiceManager.Instance;
            var order = new List<KeyValuePair<Spell, int>>();
            for (int i = 0; i < sortedSpells.Count; i++)
            {
                string[] w = vm != null ? vm.CommandWords(sortedSpells[i].VoiceCommandKey) : null;
                order.Add(new KeyValuePair<Spell, int>(sortedSpells[i], w != null ? w.Length : 0));
            }
            // A stable sort: equal lengths keep the wand's order.
            var indexed = new List<int>();
            for (int i = 0; i < order.Count; i++) indexed.Add(i);
            indexed.Sort((a, b) => order[b].Value != order[a].Value ? order[b].Value.CompareTo(order[a].Value) : a.CompareTo(b));
            sortedSpells = indexed.ConvertAll(i => order[i].Key);
        }

        /// <summary>Finds the spell whose words were all heard, in order; those words leave the
        /// cached words.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetVoiceSpell(string input, out int index)
        {
            index = -1;
            if (sortedFrom != spells || sortedSpells == null) SortSpells();
            VoiceManager vm = VoiceManager.Instance;
            if (vm == null || string.IsNullOrEmpty(input)) return false;
            string[] heard = input.ToUpperInvariant().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < sortedSpells.Count; i++)
            {
                Spell s = sortedSpells[i];
                if (s == null) continue;
                string[] words = vm.CommandWords(s.VoiceCommandKey);
                if (words == null || words.Length == 0) continue;
                bool all = true;
                int pos = 0;
                foreach (string w in words)
                {
                    while (pos < heard.Length && heard[pos] != w.ToUpperInvariant()) pos++;
                    if (pos >= heard.Length) { all = false; break; }
                    pos++;
                }
                if (!all) continue;
                index = i;
                foreach (string w in words)
                    for (int c = 0; c < cachedWords.Count; c++)
                        if (string.Equals(cachedWords[c], w, StringComparison.OrdinalIgnoreCase)) { cachedWords.RemoveAt(c); break; }
                return true;
            }
            return false;
        }

        /// <summary>What the holder said reaches the wand: cast the spell it names, if any.</summary>
        public bool Hear(string words)
        {
            foreach (string w in words.ToUpperInvariant().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                cachedWords.Add(w);
            while (cachedWords.Count > 12) cachedWords.RemoveAt(0);
            string input = string.Join(" ", cachedWords);
            if (!TryGetVoiceSpell(input, out int index))
                return false;
            if (sortedFrom != spells) SortSpells();
            if (index < 0 || index >= sortedSpells.Count) return false;
            Spell spell = sortedSpells[index];
            cachedWords.Clear();
            if (spell == null) return false;
            if (!spell.isInitialized) spell.Initialize(NetworkcasterIdentity);
            if (!spell.CanCast())
            {
                Report.Say("cast", spell.Describe() + " refused for " + spell.CasterName()
                    + (spell.IsCasting ? " (already casting)" : spell.IsOnCooldown ? " (cooling down)" : " (no charges: " + spell.CurrentCharges + "/" + spell.MaxCharges + ")"));
                RpcCastFail();
                return false;
            }
            spell.CastSpell();
            if (spell.IsInstantCast) spell.StopSpell();
            else { channelling = spell; channelEnd = Time.time + channelSeconds; }
            return true;
        }

        private void LateUpdate()
        {
            if (channelling != null && Time.time >= channelEnd)
            {
                Spell s = channelling;
                channelling = null;
                if (s != null) s.StopSpell();
            }
        }

        /// <summary>Tells the caster the spell didn't go off.</summary>
        [ClientRpc]
        public void RpcCastFail()
        {
            Report.Say("effect", "cast fizzles for " + CasterName());
        }
    }
}
