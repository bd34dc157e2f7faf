using BepInEx.Configuration;
using FMODUnity;
using MonsterLove.StateMachine;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
}
