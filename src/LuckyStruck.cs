/*
 * Runs four thunder abilities on the server and plays their visuals on clients: a timed punch
 * ticker, a chain bind on the monsters nearest the aim, a timed speed and stamina boost, and a
 * bolt storm driven by its own ticker. Each OnSpellActivate clamps its config values and sends
 * RpcPlayEffect with a Quaternion that carries plain numbers (net ids, seconds, radius, speed)
 * rather than a rotation. Each override reads those fields only for its own effect codes and
 * passes any other code to the base. The two MonoBehaviour tickers are destroyed when a round
 * starts or ends, and they detach those handlers in OnDestroy.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Server-side punches: every tick, strikes everything in a short capsule
/// in front of the pawn until the punches run out.
/// </summary>
internal class LuckGlovesRunner : MonoBehaviour
{
    /// <summary>
    /// Pawn that throws the punches; the ticker destroys itself once this is null or dead.
    /// </summary>
    Pawn pawn;
    /// <summary>
    /// Punches still to throw.
    /// </summary>
    int left;
    float every;
    float reach;
    /// <summary>
    /// Time.time when the next punch is due.
    /// </summary>
    float next;

    public void Init(Pawn pawn, int punches, float every, float reach)
    {
        this.pawn = pawn;
        left = punches;
        this.every = every;
        this.reach = reach;
        // The first punch waits half an interval, so with every = 0.4 it lands 0.2 s after Init
        // and later ones follow 0.4 s apart.
        next = Time.time + every * 0.5f;
        RoundEvents.Started += Stop;
        RoundEvents.Ended += Stop;
    }

    /// <summary>
    /// A destroyed Unity object compares equal to null, so a round event that reaches this handler
    /// after destruction does nothing.
    /// </summary>
    void Stop() { if (this != null) Destroy(gameObject); }

    void Update()
    {
        // Destroying the object also runs OnDestroy, which detaches the round handlers.
        if (!NetworkServer.active || pawn == null || pawn.IsDead || left <= 0)
        {
            Destroy(gameObject);
            return;
        }
        if (Time.time < next) return;
        // next is set from the current time, so a slow frame pushes back the later punches instead
        // of firing extra ones to catch up.
        next = Time.time + every;
        // The punch is used up before the try, so a punch that throws an exception still counts.
        left--;

        try
        {
            PokeAim.Get(pawn, out var origin, out var dir);
            // The punch starts at chest height above the pawn, not at the aim origin.
            Vector3 from = pawn.transform.position + Vector3.up * 1.1f;

            // The flattened aim is normalized and dir.y is added after clamping it to ±0.5, which
            // limits the tilt: with dir.y = -0.8 the term is -0.5, so the punch points about 27°
            // down instead of about 53°.
            Vector3 punch = DomainHelpers.Flat(dir).normalized + Vector3.up * Mathf.Clamp(dir.y, -0.5f, 0.5f);
            punch = punch.normalized;

            Vector3 to = from + punch * reach;
            // The capsule end is pulled in to the distance FreeDistance returns for this ray, and
            // `to` is rebuilt from that length.
            float d = Combat.FreeDistance(from, punch, reach, 0.3f, pawn.transform);
            to = from + punch * d;

            foreach (Combat.Victim v in Combat.GatherCapsule(pawn.netIdentity, from, to, 0.9f, false))
            {
                // The flag is cleared before each strike so that a hit on this NPC earlier in the
                // frame does not carry into this strike.
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                // Negative config damages become 0 through Mathf.Max.
                Combat.Strike(
                    v, pawn.netIdentity, punch,
                    Mathf.Max(0, Cfg.LuckGlovesEnemyDamage.Value),
                    Mathf.Max(0, Cfg.LuckGlovesPlayerDamage.Value),
                    Mathf.Max(0, Cfg.LuckGlovesPropDamage.Value),
                    4f);
            }
        }
        catch (System.Exception e) { Plugin.Log.LogWarning("Thunder God's Gloves punch: " + e.Message); }
    }

    void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}

/// <summary>
/// Binds the monsters nearest the aim point in place, strikes each once,
/// and links them together with a chain.
/// </summary>
public class LuckChainsSpell : CharmySpellBase
{
    /// <summary>
    /// Casts toward the aim, gathers enemies around the hit, keeps the nearest ones, binds them,
    /// strikes each bound one and sends one effect per link.
    /// </summary>
    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            PokeAim.Get(casterPawn, out var origin, out var dir);
            NetworkIdentity caster = NetworkcasterIdentity;

            Combat.TargetHit aim = Combat.CastForTarget(
                caster, netIdentity, origin, dir,
                Mathf.Clamp(Cfg.LuckChainsRange.Value, 3f, 80f), 1f);
            // The area is centred on the NPC when the cast found one, otherwise on the hit point.
            Vector3 center = aim.Npc != null ? aim.Npc.CenterPosition : aim.Point;

            float radius = Mathf.Clamp(Cfg.LuckChainsRadius.Value, 1f, 40f);
            float seconds = Mathf.Clamp(Cfg.LuckChainsSeconds.Value, 0.5f, 30f);

            var found = Combat.FindEnemies(center, radius);
            // Null, killed and protected NPCs are never bound.
            found.RemoveAll(n => n == null || n.IsKilled || Combat.IsProtectedNpc(n));
            // Sorting by squared distance gives the same order as true distance, nearest first, so
            // each chain link joins a monster to the next farther one.
            found.Sort((x, y) => (x.transform.position - center).sqrMagnitude
                .CompareTo((y.transform.position - center).sqrMagnitude));
            // Only the nearest LuckChainsTargets (at least 1) are kept: with 7 found and a target
            // count of 3, RemoveRange(3, 4) leaves 3, and a count of 0 or less still keeps 1.
            if (found.Count > Mathf.Max(1, Cfg.LuckChainsTargets.Value))
                found.RemoveRange(Mathf.Max(1, Cfg.LuckChainsTargets.Value),
                    found.Count - Mathf.Max(1, Cfg.LuckChainsTargets.Value));

            // Only NPCs that NpcHold.Add accepts count as bound and get struck or chained.
            var bound = new System.Collections.Generic.List<NpcBehaviour>();
            foreach (NpcBehaviour n in found)
                if (NpcHold.Add(n, "LuckChains", seconds))
                    bound.Add(n);

            // No NPC bound means the spell is refunded and no effect is sent.
            if (bound.Count == 0)
            {
                Refund("Thunder Chains", "no monster near where you aimed");
                return;
            }

            // With zero damage the strike is skipped, but the chain effect is still sent.
            int strike = Mathf.Max(0, Cfg.LuckChainsEnemyDamage.Value);
            for (int i = 0; i < bound.Count; i++)
            {
                NpcBehaviour n = bound[i];
                if (strike > 0)
                {
                    n.CollisionHitThisFrame = false;
                    Combat.HitNpc(n, strike, Vector3.up, 0f, caster);
                }
                NpcBehaviour next = i + 1 < bound.Count ? bound[i + 1] : null;
                // x = this one's netId, y = the next one to tie it to, z = bind seconds,
                // and w is the caster's netId on the first link only, so the chain starts at them.
                RpcPlayEffect((SpellEffectType)Fx.LuckChainCode, n.CenterPosition,
                    new Quaternion(n.netId,
                        next != null ? next.netId : 0f,
                        seconds,
                        i == 0 ? casterPawn.netId : 0f));
            }

            Plugin.Log.LogInfo(string.Format("Thunder Chains: {0} monster(s) chained.", bound.Count));
        }
        catch (System.Exception e) { Plugin.Log.LogError("Thunder Chains failed: " + e); }
    }

    /// <summary>
    /// For the chain code, w above 0.5 marks the first link, so only that link gets the caster's
    /// hand position as an extra endpoint and plays the sound.
    /// </summary>
    public override void RpcPlayEffect(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType != Fx.LuckChainCode)
        {
            base.RpcPlayEffect(effectType, position, rotation);
            return;
        }
        Pawn other = rotation.w > 0.5f ? Named(rotation.w) : null;
        // The net ids travel as floats and are rounded back to uint here.
        Fx.LuckChain((uint)Mathf.RoundToInt(rotation.x), (uint)Mathf.RoundToInt(rotation.y),
            rotation.z, position,
            other != null ? TipOr(other.transform.position + Vector3.up * 1.2f) : Vector3.zero,
            other != null);
        if (rotation.w > 0.5f) Sound(position, true);
    }
}

/// <summary>
/// Speed and stamina boost for the caster for a while.
/// </summary>
public class LuckBootsSpell : CharmySpellBase
{
    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            float seconds = Mathf.Clamp(Cfg.LuckBootsSeconds.Value, 1f, 300f);
            // Payload: x is the caster's net id, y the seconds, and z the speed factor clamped to
            // 1–4.
            RpcPlayEffect((SpellEffectType)Fx.LuckBootsCode, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds,
                    Mathf.Clamp(Cfg.LuckBootsSpeed.Value, 1f, 4f), 0f));
            Plugin.Log.LogInfo(string.Format("Thunder God's Boots for {0:0}s.", seconds));
        }
        catch (System.Exception e) { Plugin.Log.LogError("Thunder God's Boots failed: " + e); }
    }

    public override void RpcPlayEffect(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType != Fx.LuckBootsCode)
        {
            base.RpcPlayEffect(effectType, position, rotation);
            return;
        }
        Pawn who = Named(rotation.x);
        if (who == null) return;
        // Speed and stamina are applied only on the client that owns the caster, while the effect
        // and sound play on every client that receives this.
        if (who.isLocalPlayer)
        {
            SpeedBoost.Apply(who, "LuckBoots", rotation.z, rotation.y);
            StaminaBoost.Apply(who, rotation.y, "LuckBoots");
        }
        Fx.LuckBoots(who, rotation.y);
        Sound(position, false);
    }
}

/// <summary>
/// Calls down bolts around the caster for a while, each one hitting a
/// monster in range when there is one.
/// </summary>
public class LuckRoarSpell : CharmySpellBase
{
    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            float seconds = Mathf.Clamp(Cfg.LuckRoarSeconds.Value, 1f, 60f);
            float radius = Mathf.Clamp(Cfg.LuckRoarRadius.Value, 2f, 50f);
            // The visual storm is sent once here; the bolts themselves come from the runner
            // created below.
            RpcPlayEffect((SpellEffectType)Fx.LuckRoarCode, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, radius, 0f));

            new GameObject("MOD_LuckRoar").AddComponent<LuckRoarRunner>().Init(this, casterPawn, seconds, radius);
            Plugin.Log.LogInfo(string.Format("Thunder God's Roar for {0:0}s.", seconds));
        }
        catch (System.Exception e) { Plugin.Log.LogError("Thunder God's Roar failed: " + e); }
    }

    public override void RpcPlayEffect(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch ((int)effectType)
        {
            // x is the caster's net id, y the seconds and z the radius, matching what
            // OnSpellActivate packed.
            case Fx.LuckRoarCode:
            {
                Pawn caster = Named(rotation.x);
                if (caster != null) Fx.LuckStorm(caster, rotation.y, rotation.z);
                Sound(position, false);
                break;
            }
            case Fx.LuckRoarBoltCode:
                // x is 1 when the bolt hit a monster and 0 for a bolt on empty ground.
                Fx.LuckSkyBolt(position, rotation.x > 0.5f);
                Sound(position, true);
                break;
            default:
                base.RpcPlayEffect(effectType, position, rotation);
                break;
        }
    }
}

/// <summary>Server ticker for the roar: calls in a bolt at a monster in range.</summary>
internal class LuckRoarRunner : MonoBehaviour
{
    LuckRoarSpell spell;
    Pawn pawn;
    /// <summary>
    /// Time.time at which the storm ends.
    /// </summary>
    float until;
    float radius;
    /// <summary>
    /// Time.time of the next bolt; the first one falls 0.4 s after Init.
    /// </summary>
    float next;

    public void Init(LuckRoarSpell spell, Pawn pawn, float seconds, float radius)
    {
        this.spell = spell;
        this.pawn = pawn;
        this.radius = radius;
        until = Time.time + seconds;
        next = Time.time + 0.4f;
        RoundEvents.Started += Stop;
        RoundEvents.Ended += Stop;
    }

    void Stop() { if (this != null) Destroy(gameObject); }

    void Update()
    {
        // The runner also stops once the spell object is gone, since each bolt is sent through it.
        if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until || spell == null)
        {
            Destroy(gameObject);
            return;
        }
        if (Time.time < next) return;
        // The interval is read from config again on every bolt and clamped to 0.1–5 s.
        next = Time.time + Mathf.Clamp(Cfg.LuckRoarStrikeEvery.Value, 0.1f, 5f);

        try
        {
            Vector3 me = pawn.transform.position;
            var found = Combat.FindEnemies(me, radius);
            // NPCs that a wall hides from the pawn's chest height are skipped; protected NPCs stay
            // eligible but get zero force below.
            found.RemoveAll(n => n == null || n.IsKilled || Combat.BlockedByWall(me + Vector3.up * 1.2f, n.CenterPosition, pawn.transform, n.transform));
            if (found.Count > 0)
            {
                // Random.Range with int arguments excludes its maximum, so the index stays within
                // 0..Count-1.
                NpcBehaviour pick = found[Random.Range(0, found.Count)];
                pick.CollisionHitThisFrame = false;
                Combat.HitNpc(pick, Mathf.Max(0, Cfg.LuckRoarEnemyDamage.Value),
                    Vector3.up, Combat.IsProtectedNpc(pick) ? 0f : 5f, pawn.netIdentity);
                spell.RpcPlayEffect((SpellEffectType)Fx.LuckRoarBoltCode, pick.transform.position, new Quaternion(1f, 0f, 0f, 0f));
            }
            else
            {
                // Nothing there: a bolt somewhere around them so the roar
                // still reads like a roar.
                Vector2 off = UnityEngine.Random.insideUnitCircle * radius * 0.7f;
                // The ground point lies within 70% of the radius (7 m for a radius of 10), found
                // from 1.5 m above that spot.
                Vector3 ground = Combat.GroundBelow(me + new Vector3(off.x, 1.5f, off.y), pawn.transform, 6f);
                spell.RpcPlayEffect((SpellEffectType)Fx.LuckRoarBoltCode, ground, new Quaternion(0f, 0f, 0f, 0f));
            }
        }
        catch (System.Exception e) { Plugin.Log.LogWarning("Thunder God's Roar strike: " + e.Message); }
    }

    void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}
