// Stand-in for the game (see README.md): the props a player holds in hand (wands and potions),
// their item data and state, and the potions' effects.
using System;
using System.Runtime.CompilerServices;
using Mirror;
using StandIn;
using UnityEngine;

namespace YAPYAP
{
    /// <summary>What the inventory and the shop show for an item: its name key and icon.</summary>
    public class ItemData
    {
        public string localisationKey = "";
        public Sprite icon;
    }

    /// <summary>Where a held prop is.</summary>
    public enum PropState
    {
        Idle = 0,
        Held = 1,
        Placed_Down = 2,
        Loose = 3,
        Unpickup = Idle,   // lying about, picked up by no one (the same state as Idle)
        IDLE = Idle,
    }

    /// <summary>A held prop's state and who holds it.</summary>
    public struct PuppetPropState
    {
        public PropState state;
        public NetworkIdentity InteractorIdentity;
        public PawnPropInteractions Interactor;
    }

    /// <summary>A prop that can be picked up, carried in the inventory, used, and sold in the shop.</summary>
    public class NetworkPuppetProp : NetworkBehaviour
    {
        public ItemData itemData = new ItemData();
        public int purchasePrice;
        public bool persistable = true;
        public bool IsGrabable = true;
        public bool IsShopItem;
        public bool isDestroyed;
        public PuppetPropState currentState;

        public PuppetPropState CurrentState => currentState;
        public bool IsInInventory() => currentState.state == PropState.Held;

        /// <summary>The item's shown name.</summary>
        public string DisplayName =>
            itemData != null && !string.IsNullOrEmpty(itemData.localisationKey) ? Translator.Translate(itemData.localisationKey, this) : name;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInteract(NetworkIdentity interactor)
        {
            return IsGrabable && !isDestroyed && currentState.state != PropState.Held;
        }

        /// <summary>Marks the prop as held by a player (or dropped when null).</summary>
        public void SetHolder(Pawn holder)
        {
            currentState.state = holder != null ? PropState.Held : PropState.Loose;
            currentState.InteractorIdentity = holder != null ? holder.netIdentity : null;
            currentState.Interactor = holder != null ? holder.GetComponent<PawnPropInteractions>() : null;
            // A held prop is carried in the holder's right hand; a dropped one stays where it is.
            if (holder != null)
            {
                transform.SetParent(holder.transform, false);
                transform.localPosition = new Vector3(0.3f, 1.3f, 0.4f);
                transform.localRotation = Quaternion.identity;
            }
            else transform.SetParent(null, true);
            OnHeldChanged(holder);
        }

        protected virtual void OnHeldChanged(Pawn holder) { }

        /// <summary>The holder uses the prop (server side).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnPropUsed(bool useInput)
        {
            Report.Say("inventory", DisplayName + " used by " + HolderName());
        }

        internal string HolderName()
        {
            Pawn p = currentState.InteractorIdentity != null ? currentState.InteractorIdentity.GetComponent<Pawn>() : null;
            return p != null ? p.PlayerName : "nobody";
        }

        [ClientRpc]
        public void RpcCastFail()
        {
            Report.Say("effect", DisplayName + " fizzles for " + HolderName());
        }
    }

    /// <summary>A wand: a held prop with a spell (for a voice wand, a VoiceSpell holding its spells).</summary>
    public class NetworkPuppetWandProp : NetworkPuppetProp
    {
        public Spell Spell;
        public Transform WandTip;
        public Transform VFXTip;

        protected override void OnHeldChanged(Pawn holder)
        {
            if (Spell == null) Spell = GetComponent<Spell>();
            if (Spell == null) return;
            Spell.Initialize(holder != null ? holder.netIdentity : null);
            Spell.SetWandHeld(holder != null);
            if (Spell is VoiceSpell voice && voice.spells != null)
                foreach (Spell s in voice.spells)
                    if (s != null) s.SetWandHeld(holder != null);
        }

        /// <summary>Using a wand that isn't a voice wand casts its one spell.</summary>
        public override void OnPropUsed(bool useInput)
        {
            if (Spell == null || Spell is VoiceSpell)
            {
                base.OnPropUsed(useInput);
                Report.Say("cast", DisplayName + " is cast by voice; say a spell's words");
                return;
            }
            if (Spell.CanCast()) { Spell.CastSpell(); if (Spell.IsInstantCast) Spell.StopSpell(); }
            else RpcCastFail();
        }
    }

    /// <summary>What drinking a potion does.</summary>
    public abstract class PotionEffect : MonoBehaviour
    {
        public abstract void ApplyEffect(Pawn pawn);
    }

    /// <summary>One more jump in the air.</summary>
    public class PotionEffectDoubleJump : PotionEffect
    {
        public override void ApplyEffect(Pawn pawn)
        {
            pawn.EffectiveAdditiveExtraAirJumps++;
            Report.Say("effect", pawn.PlayerName + " can jump " + pawn.EffectiveAdditiveExtraAirJumps + " more time(s) in the air");
        }
    }

    /// <summary>More health for good.</summary>
    public class PotionEffectMaxHp : PotionEffect
    {
        public int amount = 25;

        public override void ApplyEffect(Pawn pawn)
        {
            if (pawn.Hurtbox != null) pawn.Hurtbox.SvModifyMaxHp(amount);
            Report.Say("effect", pawn.PlayerName + " gains " + amount + " max health");
        }
    }

    /// <summary>Heals at once.</summary>
    public class PotionEffectHeal : PotionEffect
    {
        public int amount = 50;

        public override void ApplyEffect(Pawn pawn)
        {
            if (pawn.Hurtbox != null) pawn.Hurtbox.SvApplyHeal(amount);
            Report.Say("effect", pawn.PlayerName + " heals " + amount);
        }
    }

    /// <summary>A potion: drunk once, then empty.</summary>
    public class NetworkPuppetPropPotion : NetworkPuppetProp
    {
        public PotionEffect potionEffect;
        public Color mainColor = Color.white;
        public bool isEmpty;

        public bool IsEmpty => isEmpty;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnPropUsed(bool useInput)
        {
            if (!useInput || isEmpty) return;
            ApplyEffect();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyEffect()
        {
            Pawn drinker = currentState.InteractorIdentity != null ? currentState.InteractorIdentity.GetComponent<Pawn>() : null;
            if (drinker == null || potionEffect == null) return;
            isEmpty = true;
            Report.Say("inventory", drinker.PlayerName + " drinks " + DisplayName);
            potionEffect.ApplyEffect(drinker);
        }
    }
}
