/*
 * Keeps player progress and settings in Unity PlayerPrefs, reached through one lazily created
 * Database instance. Hard currency is stored as an encrypted string, and experience and level as
 * ints. Opened skills and opened entrepreneurs are stored as comma-joined strings, and the audio
 * switches and the initial-gold flag as 0/1 ints. Most getters write a default when their key is
 * missing, so a read can also seed storage. When FB.IsLoggedIn is true, the currency, experience
 * and level setters also send the new value through NetworkConnection.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace ProjectParadise
{
    public class Database
    {
        /// <summary>
        /// Shared instance, created on the first access to Instance; the private constructor stops
        /// other code from creating more.
        /// </summary>
        private static Database instance = null;

        private Database()
        {
        }

        public static Database Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Database();
                }
                return instance;
            }
        }

        /// <summary>
        /// On the first read the key is seeded with the encrypted text of 0, so the decrypt step
        /// always has data. int.Parse throws if the decrypted text is not an integer.
        /// </summary>
        public int GetHardCurrency()
        {
            if (!PlayerPrefs.HasKey(DatabaseConstants.HARD_CURRENCY_ENCRYPT))
            {
                int defaultHardCurrency = 0;
                string response = EncryptionClient.EncryptData(defaultHardCurrency.ToString());
                PlayerPrefs.SetString(DatabaseConstants.HARD_CURRENCY_ENCRYPT, response);
            }
            int hardCurrency = int.Parse(EncryptionClient.DecryptString(PlayerPrefs.GetString(DatabaseConstants.HARD_CURRENCY_ENCRYPT)));
            Debug.Log("TESTE: GetHardCurrency: " + hardCurrency);
            return hardCurrency;
        }

        /// <summary>
        /// The local copy is written with EncryptionClient.EncryptData, but the copy sent to the
        /// server goes through Encryption.EncryptString, so the two stored forms come from
        /// different calls.
        /// </summary>
        public void SetHardCurrency(int hardCurrencyQuantity)
        {
            string encryptedHardCurrency = EncryptionClient.EncryptData(hardCurrencyQuantity.ToString());
            Debug.Log("TESTE: SetHardCurrency: " + hardCurrencyQuantity);
            PlayerPrefs.SetString(DatabaseConstants.HARD_CURRENCY_ENCRYPT, encryptedHardCurrency);
            if (FB.IsLoggedIn)
            {
                NetworkConnection.Instance.SetDataGold(Encryption.EncryptString(hardCurrencyQuantity.ToString()));
            }
        }

        /// <summary>
        /// The list is returned without removing duplicates. On an empty store, Split yields a
        /// single empty string, so the result is never a zero-length array.
        /// </summary>
        public string[] GetOpenedEntrepreneurs()
        {
            if (!PlayerPrefs.HasKey("OPENED_ENTREPRENEURS"))
            {
                PlayerPrefs.SetString("OPENED_ENTREPRENEURS", string.Empty);
            }
            string itemsOpened = PlayerPrefs.GetString("OPENED_ENTREPRENEURS");
            string[] especialistsOpened = itemsOpened.Split(',');
            return especialistsOpened;
        }

        /// <summary>
        /// Appends the item after a comma. A missing key reads as empty, so the first item is
        /// stored alone. Repeated items are kept in storage, and GetOpenedSkills removes them when
        /// reading.
        /// </summary>
        public void SetOpenedSkill(string itemToAdd)
        {
            string getItems = PlayerPrefs.GetString("OPENED_SKILLS");
            if (getItems != string.Empty)
            {
                itemToAdd = getItems + "," + itemToAdd;
            }
            PlayerPrefs.SetString("OPENED_SKILLS", itemToAdd);
        }

        public string[] GetOpenedSkills()
        {
            if (!PlayerPrefs.HasKey("OPENED_SKILLS"))
            {
                PlayerPrefs.SetString("OPENED_SKILLS", string.Empty);
            }
            string itemsOpened = PlayerPrefs.GetString("OPENED_SKILLS");
            string[] especialistsOpened = itemsOpened.Split(',');
            especialistsOpened = RemoveDuplicates(especialistsOpened);
            return especialistsOpened;
        }
        /// <summary>
        /// Removes duplicates while keeping order, and the first occurrence wins. Example:
        /// ["a","b","a"] gives ["a"], then "b" is added after failing to match "a", then the second
        /// "a" matches and is skipped, so the result is ["a","b"]. An empty input returns an empty
        /// array.
        /// </summary>
        public string[] RemoveDuplicates(string[] myList)
        {
            List<string> newList = new List<string>();
            for (int i = 0; i < myList.Length; i++)
            {
                if (newList.Count < 1)
                {
                    newList.Add(myList[i]);
                }
                else
                {
                    // An item is added only when the scan reaches the last kept entry without a
                    // match. A match breaks out first, so that item is skipped.
                    for (int j = 0; j < newList.Count; j++)
                    {
                        if (myList[i] == newList[j])
                        {
                            break;
                        }
                        else if (j == (newList.Count - 1))
                        {
                            newList.Add(myList[i]);
                        }
                    }
                }
            }

            return newList.ToArray();
        }
        /// <summary>
        /// Same append rule as SetOpenedSkill, but GetOpenedEntrepreneurs does not remove
        /// duplicates, so an item added twice is returned twice.
        /// </summary>
        public void SetOpenedEntrepreneurs(string itemToAdd)
        {
            string getItems = PlayerPrefs.GetString("OPENED_ENTREPRENEURS");
            if (getItems != string.Empty)
            {
                itemToAdd = getItems + "," + itemToAdd;
            }
            PlayerPrefs.SetString("OPENED_ENTREPRENEURS", itemToAdd);
        }

		public int GetExperience()
		{
            if (!PlayerPrefs.HasKey(DatabaseConstants.EXPERIENCE))
            {
                PlayerPrefs.SetInt(DatabaseConstants.EXPERIENCE, 0);
            }
            return PlayerPrefs.GetInt(DatabaseConstants.EXPERIENCE);
		}

		/// <summary>
		/// The network push runs before the local write and only while logged in. The value is sent
		/// as a plain decimal string, unlike gold.
		/// </summary>
		public void SetExperience(int experienceQuantity)
		{
            if (FB.IsLoggedIn)
            {
                NetworkConnection.Instance.SetDataXP(experienceQuantity.ToString());
            }
            PlayerPrefs.SetInt(DatabaseConstants.EXPERIENCE, experienceQuantity);
		}

		/// <summary>
		/// With no stored value, a player starts at level 1, not 0.
		/// </summary>
		public int GetLevel()
		{
            if (!PlayerPrefs.HasKey(DatabaseConstants.LEVEL))
            {
                PlayerPrefs.SetInt(DatabaseConstants.LEVEL, 1);
            }
            return PlayerPrefs.GetInt(DatabaseConstants.LEVEL);
		}

		public void SetLevel(int level)
		{
            if (FB.IsLoggedIn)
            {
                NetworkConnection.Instance.SetDataLevel(level.ToString());
            }
			PlayerPrefs.SetInt(DatabaseConstants.LEVEL, level);
		}

		/// <summary>
		/// Returns true on the first call, or when more than a day has passed since the stored
		/// time, and only in those cases records the current time. A false result leaves the stored
		/// time unchanged, so the day is counted from the last granted bonus.
		/// </summary>
		public bool SaveAndCheckDailyBonusDate()
        {
            float dateInTicks = (float)DateTime.Now.Ticks;
            
			if (PlayerPrefs.HasKey(DatabaseConstants.DAILY_BONUS_DATE))
            {
                float lastSavedCaseDateInTicks = PlayerPrefs.GetFloat(DatabaseConstants.DAILY_BONUS_DATE);
                // One tick is 100 ns, so 864000000000 ticks is 86,400 seconds, or 24 hours.
                float dateInTicksPlusADay = lastSavedCaseDateInTicks + 864000000000f;
                if (dateInTicks > dateInTicksPlusADay)
                {
                    PlayerPrefs.SetFloat(DatabaseConstants.DAILY_BONUS_DATE, dateInTicks);
                    return true;
                }
                return false;
            }
            else
            {
                PlayerPrefs.SetFloat(DatabaseConstants.DAILY_BONUS_DATE, dateInTicks);
                return true;
            }
        }
        /// <summary>
        /// A missing key is stored as 1 and reads as on. Any stored value other than 1 reads as
        /// off. The music and SFX checks below follow the same rule.
        /// </summary>
        public bool CheckSoundState()
        {
            if (PlayerPrefs.HasKey(DatabaseConstants.SOUND_STATE))
            {
                int sound = PlayerPrefs.GetInt(DatabaseConstants.SOUND_STATE);
                if (sound == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                PlayerPrefs.SetInt(DatabaseConstants.SOUND_STATE, 1);
                return true;
            }
        }
        /// <summary>
        /// Flips the stored flag. A missing key is read as 1, so the first call turns sound off.
        /// </summary>
        public void ChangeSound()
        {
            int sound = PlayerPrefs.GetInt(DatabaseConstants.SOUND_STATE, 1);
            if (sound == 1)
            {
                PlayerPrefs.SetInt(DatabaseConstants.SOUND_STATE, 0);
            }
            else
            {
                PlayerPrefs.SetInt(DatabaseConstants.SOUND_STATE, 1);
            }
        }
        public bool CheckMusicState()
        {
            if (PlayerPrefs.HasKey(DatabaseConstants.MUSIC_STATE))
            {
                int sound = PlayerPrefs.GetInt(DatabaseConstants.MUSIC_STATE);
                if (sound == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                PlayerPrefs.SetInt(DatabaseConstants.MUSIC_STATE, 1);
                return true;
            }
        }
        public void SetMusicState(bool state)
        {
            PlayerPrefs.SetInt(DatabaseConstants.MUSIC_STATE, state ? 1 : 0);
        }
        public bool CheckSFXState()
        {
            if (PlayerPrefs.HasKey(DatabaseConstants.SFX_STATE))
            {
                int sound = PlayerPrefs.GetInt(DatabaseConstants.SFX_STATE);
                if (sound == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                PlayerPrefs.SetInt(DatabaseConstants.SFX_STATE, 1);
                return true;
            }
        }
        public void SetSFXState(bool state)
        {
            PlayerPrefs.SetInt(DatabaseConstants.SFX_STATE, state ? 1 : 0);
        }
        public void GivenInitialGold()
        {
            PlayerPrefs.SetInt(DatabaseConstants.INITIAL_GOLD, 1);
        }
        /// <summary>
        /// Returns 0 until GivenInitialGold stores 1, because GetInt returns 0 for a missing key.
        /// </summary>
        public int InitialGoldStatus()
        {
            return PlayerPrefs.GetInt(DatabaseConstants.INITIAL_GOLD);
        }
    }
}
