using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using UnityEngine;

namespace ProjectParadise
{
    /// <summary>
    /// Shared helpers: the text form of the data sent through room properties, rewards, colours,
    /// room names and small collection conversions.
    /// </summary>
    public static class Utils
    {
        private static readonly string[] _maleNames = { "Arthur", "Bruno", "Carlos", "Daniel", "Eduardo", "Felipe", "Gabriel", "Hugo", "Lucas", "Miguel", "Pedro", "Rafael" };
        private static readonly string[] _femaleNames = { "Alice", "Beatriz", "Camila", "Diana", "Elena", "Fernanda", "Gabriela", "Helena", "Julia", "Laura", "Mariana", "Sofia" };

        #region Serialization

        /// <summary>
        /// Writes the object as JSON. Classes marked Serializable keep every field, private ones
        /// included; a resource asset is written as its name and an event delegate is left out.
        /// With log set the text is also printed.
        /// </summary>
        public static string SerializeClass<T>(T value, bool log = true)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                CreateSerializer(typeof(T)).WriteObject(stream, value);
                string data = Encoding.UTF8.GetString(stream.ToArray());
                if (log)
                {
                    Debug.Log("SerializeClass " + typeof(T).Name + ": " + data);
                }
                return data;
            }
        }

        /// <summary>
        /// Reads back what SerializeClass wrote; an event delegate comes back null.
        /// </summary>
        public static T DeserializeClass<T>(string data, bool log = true)
        {
            if (log)
            {
                Debug.Log("DeserializeClass " + typeof(T).Name + ": " + data);
            }
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            {
                return (T)CreateSerializer(typeof(T)).ReadObject(stream);
            }
        }

        private static DataContractJsonSerializer CreateSerializer(Type type)
        {
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
            settings.DataContractSurrogate = new GameDataSurrogate();
            return new DataContractJsonSerializer(type, settings);
        }

        /// <summary>
        /// The JSON stand-in for a WorldResource asset.
        /// </summary>
        [DataContract]
        private class ResourceName
        {
            [DataMember]
            public string N;
        }

        /// <summary>
        /// The JSON stand-in for a delegate: always written as null.
        /// </summary>
        [DataContract]
        private class NoData
        {
        }

        /// <summary>
        /// Swaps the members that cannot travel as data: a WorldResource goes by its name, a
        /// delegate (a listener in the scene) is dropped.
        /// </summary>
        private class GameDataSurrogate : IDataContractSurrogate
        {
            public Type GetDataContractType(Type type)
            {
                if (type == typeof(WorldResource))
                {
                    return typeof(ResourceName);
                }
                if (typeof(Delegate).IsAssignableFrom(type))
                {
                    return typeof(NoData);
                }
                return type;
            }

            public object GetObjectToSerialize(object obj, Type targetType)
            {
                WorldResource resource = obj as WorldResource;
                if (resource != null)
                {
                    ResourceName name = new ResourceName();
                    name.N = resource.N;
                    return name;
                }
                if (obj is Delegate)
                {
                    return null;
                }
                return obj;
            }

            public object GetDeserializedObject(object obj, Type targetType)
            {
                ResourceName name = obj as ResourceName;
                if (name != null)
                {
                    WorldResource resource = ScriptableObject.CreateInstance<WorldResource>();
                    resource.N = name.N;
                    return resource;
                }
                if (obj is NoData)
                {
                    return null;
                }
                return obj;
            }

            public object GetCustomDataToExport(MemberInfo memberInfo, Type dataContractType)
            {
                return null;
            }

            public object GetCustomDataToExport(Type clrType, Type dataContractType)
            {
                return null;
            }

            public void GetKnownCustomDataTypes(Collection<Type> customDataTypes)
            {
            }

            public Type GetReferencedTypeOnImport(string typeName, string typeNamespace, object customData)
            {
                return null;
            }

            public CodeTypeDeclaration ProcessImportedType(CodeTypeDeclaration typeDeclaration, CodeCompileUnit compileUnit)
            {
                return typeDeclaration;
            }
        }

        #endregion

        #region Game values

        public static int GetGameMaxRounds(GameTypeObject.GameType gameType)
        {
            switch (gameType)
            {
                case GameTypeObject.GameType.SHORT:
                    return GameManager.SHORT_DURATION_MAX_TURNS;
                case GameTypeObject.GameType.LONG:
                    return GameManager.LONG_DURATION_MAX_TURNS;
                default:
                    return GameManager.MEDIUM_DURATION_MAX_TURNS;
            }
        }

        /// <summary>
        /// A holder's share of a reward, rounded down: 300 at 50 percent gives 150.
        /// </summary>
        public static int GetBonusValue(int reward, int percentage)
        {
            return reward * percentage / 100;
        }

        /// <summary>
        /// A holder's share of the die value times the card's multiplier.
        /// </summary>
        public static int GetBonusValue(int diceValue, int multiply, int percentage)
        {
            return GetBonusValue(diceValue * multiply, percentage);
        }

        /// <summary>
        /// The XP for a completed business: the player's shares of the card's entrepreneur and
        /// investor multipliers. A card with profits 2 and 1 (stored as 200 and 100) gives its
        /// sole owner 300.
        /// </summary>
        public static int CalculateCompletedBusinessXp(BusinessCard card, int entrepreneurPercentage, int investorPercentage)
        {
            return GetBonusValue(card.EntrepreneurRewardMultiply, entrepreneurPercentage) + GetBonusValue(card.InvestorRewardMultiply, investorPercentage);
        }

        /// <summary>
        /// A first name for a CPU player.
        /// </summary>
        public static string GetRandomName(Gender gender)
        {
            string[] names = gender == Gender.Female ? _femaleNames : _maleNames;
            return names[UnityEngine.Random.Range(0, names.Length)];
        }

        /// <summary>
        /// The title the player typed, from a room name made as Title&amp;PlayerName-NNNNNN.
        /// </summary>
        public static string GetRoomName(string roomName)
        {
            int separator = roomName.IndexOf('&');
            return separator < 0 ? roomName : roomName.Substring(0, separator);
        }

        #endregion

        #region Text and colour

        /// <summary>
        /// "00c1ff" or "#00c1ff" (an alpha pair may follow) to a colour.
        /// </summary>
        public static Color HexToColor(string hex)
        {
            hex = hex.TrimStart('#');
            float r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber) / 255f;
            float g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber) / 255f;
            float b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber) / 255f;
            float a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) / 255f : 1f;
            return new Color(r, g, b, a);
        }

        /// <summary>
        /// Drops every white-space character: "Territory 01 " gives "Territory01".
        /// </summary>
        public static string RemoveEmptySpace(this string text)
        {
            return new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        #endregion

        #region Collections

        /// <summary>
        /// The values in key order.
        /// </summary>
        public static List<V> DictionaryToList<K, V>(Dictionary<K, V> dictionary)
        {
            return dictionary.OrderBy(pair => pair.Key).Select(pair => pair.Value).ToList();
        }

        /// <summary>
        /// Keys are the list positions, so DictionaryToList gives the list back.
        /// </summary>
        public static Dictionary<int, T> ListToDictionary<T>(List<T> list)
        {
            Dictionary<int, T> dictionary = new Dictionary<int, T>();
            for (int i = 0; i < list.Count; i++)
            {
                dictionary.Add(i, list[i]);
            }
            return dictionary;
        }

        /// <summary>
        /// A shuffled copy of the list.
        /// </summary>
        public static List<T> ShuffleList<T>(List<T> list)
        {
            List<T> shuffled = new List<T>(list);
            for (int i = shuffled.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T item = shuffled[i];
                shuffled[i] = shuffled[j];
                shuffled[j] = item;
            }
            return shuffled;
        }

        /// <summary>
        /// The component on the object or on its nearest ancestor that has one; null if none.
        /// </summary>
        public static T FindInParents<T>(GameObject go) where T : Component
        {
            Transform current = go.transform;
            while (current != null)
            {
                T component = current.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
                current = current.parent;
            }
            return null;
        }

        #endregion
    }
}
