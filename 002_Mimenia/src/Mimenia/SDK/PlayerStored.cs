/*
 * Base for player-owned components that turn their state into a JsonObject and back. The short and
 * full names are read by reflection from static string fields called NameShort and NameFull on the
 * runtime type, including inherited ones. Saving is allowed only while the owning Player is the
 * active one. The activation and pre-deserialize hooks do nothing unless overridden.
 */
using System;
using System.Reflection;
using JetBrains.Annotations;
using UnityEngine;

namespace Mimenia.SDK
{
    public abstract class PlayerStoredOptional : PlayerStored
    {
        
    }
    
    public abstract class PlayerStored : MonoBehaviour,
        ISerializable<JsonObject>
    {
        public const string NameShort = "NameShort";
        public const string NameFull = "NameFull";

        [NonSerialized, HideInInspector] public Player Player;

        public virtual string GetNameShort()
        {
            return GetType().GetStaticFieldValue<string>(NameShort,
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
        }

        public virtual string GetNameFull()
        {
            return GetType().GetStaticFieldValue<string>(NameFull,
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
        }

        public virtual bool CanSave()
        {
            // True only when Player is the very same instance as Player.Active; with Player null
            // it is true only if Player.Active is also null.
            return ReferenceEquals(Player.Active, Player);
        }

        public virtual void OnActivated()
        {
            
        }

        public virtual void OnDeactivated()
        {

        }

        public virtual void BeforeDeserialize()
        {
            
        }
        
        [CanBeNull]
        public abstract JsonObject Serialize();

        /// <summary>
        /// The data may be null, matching the nullable result of Serialize.
        /// </summary>
        public abstract void Deserialize([CanBeNull] JsonObject _data);
    }
}
