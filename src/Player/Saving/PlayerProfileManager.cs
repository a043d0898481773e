/*
 * Keeps the player profiles as indented JSON files in a saves folder under Unity's persistent data
 * path. The single instance is built on first access, and building it loads every file with the
 * save suffix and makes the first loaded profile current. New profiles get the lowest free ID and
 * cause every profile to be rewritten. Deleting a profile removes its file and its list entry.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Newtonsoft.Json.Converters;

namespace Assets.Scripts.Player.Saving
{
    public class PlayerProfileManager
    {
        private static PlayerProfileManager instance;

        public static PlayerProfileManager Instance
        {
            get
            {
                // Built on first read, so all disk loading happens during that first access.
                if (instance == null)
                {
                    instance = new PlayerProfileManager();
                }
                return instance;
            }
        }

        public PlayerProfile CurrentProfile { get; private set; }
        public List<PlayerProfile> AllProfiles { get; private set; }

        private const string SAVES_SUFFIX = ".gak";
        private readonly string SAVES_DIRECTORY = UnityEngine.Application.persistentDataPath + "/saves/";
        private PlayerProfileManager()
        {
            AllProfiles = new();

            Directory.CreateDirectory(SAVES_DIRECTORY);

            // Only an exact suffix match is loaded, and the order GetFiles returns decides which
            // profile becomes current.
            foreach (var file in Directory.GetFiles(SAVES_DIRECTORY).Where(file => Path.GetExtension(file) == SAVES_SUFFIX))
            {
                AllProfiles.Add(LoadProfile(file));
            }

            if (AllProfiles.Any())
            {
                SelectCurrentProfile(AllProfiles[0]);
            }
        }

        private PlayerProfile LoadProfile(string path) => JsonConvert.DeserializeObject<PlayerProfile>(File.ReadAllText(path));

        public PlayerProfile CreateNewProfile(string name, string description)
        {
            // Takes the lowest non-negative ID not in use: with IDs 0, 1 and 3 taken, Except
            // yields 2 first.
            int newID = Enumerable.Range(0, int.MaxValue)
                                  .Except(AllProfiles.Select(p => p.ID))
                                  .First();
            var profile = PlayerProfile.Initialize();
            profile.ID = newID;
            profile.Name = name;
            profile.Description = description;
            AllProfiles.Add(profile);
            // Rewrites every profile's file, not only the new one.
            SaveProfilesToDisk();
            return profile;
        }

        public void DeleteProfile(PlayerProfile profile)
        {
            if (!AllProfiles.Contains(profile))
            {
                throw new Exception("Profile is not in the manager's list!");
            }
            // The file goes before the list entry, so if Delete throws, the profile stays listed.
            File.Delete(GetPathOf(profile));
            AllProfiles.Remove(profile);
        }

        public void SaveProfilesToDisk()
        {
            foreach (var profile in AllProfiles)
            {
                string serializedProfile = JsonConvert.SerializeObject(profile, Formatting.Indented);
                File.WriteAllText(GetPathOf(profile), serializedProfile);
            }
        }

        public void SelectCurrentProfile(PlayerProfile profile)
        {
            // Unlike DeleteProfile, this does not check that the profile is in AllProfiles.
            CurrentProfile = profile;
        }
        
        /// <summary>
        /// The path combines ID and Name, each character a file name cannot hold made '_' so the file
        /// stays in the saves folder; it matches a saved file only while both still hold the values
        /// it was written under.
        /// </summary>
        private string GetPathOf(PlayerProfile profile) =>
            SAVES_DIRECTORY + Path.GetInvalidFileNameChars().Aggregate(profile.ID + "-" + profile.Name, (file, c) => file.Replace(c, '_')) + SAVES_SUFFIX;
    }
}
