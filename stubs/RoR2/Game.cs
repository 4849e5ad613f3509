// Stand-in for the game (RoR2, RoR2.UI), not the game: the members that the plugin and the example host
// call, doing what their names say. Profiles are XML files in cloud storage under /UserProfiles, holding
// their keyboard, mouse and joystick maps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Zio;
using Zio.FileSystems;

namespace RoR2
{
    public class RoR2Application : MonoBehaviour
    {
        public static FileSystem cloudStorage;
        public static bool loadFinished;
        public static event Action onNextUpdate;

        public void Update()
        {
            var actions = onNextUpdate;
            onNextUpdate = null;
            actions?.Invoke();
        }
    }

    public class Run : MonoBehaviour
    {
        public static Run instance;
        public void Awake() => instance = this;
    }

    public class CharacterBody : MonoBehaviour
    {
        public Texture portraitIcon = new Texture();
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
    }

    public static class SurvivorCatalog
    {
        /// <summary>
        /// This stub has only three survivors, each from a fixed asset path. The game's catalog
        /// holds every survivor registered with it.
        /// </summary>
        public static readonly SurvivorDef[] survivorDefs = new[] { "Commando", "Huntress", "Mage" }
            .Select(survivor => new SurvivorDef { bodyPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/" + survivor + "/" + survivor + "Body.prefab").WaitForCompletion() })
            .ToArray();
        public static int survivorCount => survivorDefs.Length;
    }

    public class Language
    {
        private static readonly Dictionary<string, Language> languagesByName = new Dictionary<string, Language>();
        public readonly Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

        public static Language GetOrCreateLanguage(string name) => languagesByName.TryGetValue(name, out var language) ? language : languagesByName[name] = new Language();
    }

    public class UserProfile
    {
        public string fileName;
        public UPath filePath => "/UserProfiles/" + fileName;
        public IFileSystem fileSystem => RoR2Application.cloudStorage;
        public KeyboardMap keyboardMap = new KeyboardMap { bindings = { ["MoveForward"] = "W", ["Jump"] = "Space", ["Interact"] = "E" } };
        public MouseMap mouseMap = new MouseMap { bindings = { ["PrimarySkill"] = "LeftMouseButton", ["SecondarySkill"] = "RightMouseButton" } };
        public JoystickMap joystickMap = new JoystickMap { bindings = { ["Jump"] = "ButtonSouth" } };
    }

    public class LocalUser
    {
        public UserProfile userProfile;
        public readonly Player inputPlayer = new Player();
        public CharacterBody cachedBody { get; private set; }
        public event Action onBodyChanged;
        private CharacterBody nextBody;

        /// <summary>The game's part when the user's body changes: a new body, or none.</summary>
        public void SetBody(CharacterBody body)
        {
            nextBody = body;
            RebuildControlChain();
        }

        public void RebuildControlChain() => IL.RoR2.LocalUser.rebuildControlChain.Target(this);

        private void orig_RebuildControlChain()
        {
            cachedBody = nextBody;
            onBodyChanged?.Invoke();
        }

        public void ApplyUserProfileBindingsToRewiredPlayer()
        {
            inputPlayer.keyboardMap = (KeyboardMap)ControllerMap.CreateFromXml(ControllerType.Keyboard, userProfile.keyboardMap.ToXmlString());
            inputPlayer.mouseMap = (MouseMap)ControllerMap.CreateFromXml(ControllerType.Mouse, userProfile.mouseMap.ToXmlString());
            inputPlayer.joystickMap = (JoystickMap)ControllerMap.CreateFromXml(ControllerType.Joystick, userProfile.joystickMap.ToXmlString());
        }
    }

    public static class LocalUserManager
    {
        private static readonly List<LocalUser> localUsersList = new List<LocalUser>();

        public static LocalUser GetFirstLocalUser() => localUsersList.FirstOrDefault();

        /// <summary>The game's log-in: one local user for each profile, with its bindings applied.</summary>
        public static void SetLocalUsers(params UserProfile[] userProfiles)
        {
            localUsersList.Clear();
            foreach (var userProfile in userProfiles)
            {
                var localUser = new LocalUser { userProfile = userProfile };
                localUser.ApplyUserProfileBindingsToRewiredPlayer();
                localUsersList.Add(localUser);
            }
        }
    }

    public class FileReference
    {
        public UPath path;
        public IFileSystem fileSystem;
    }

    public class FileOutput
    {
        public FileReference fileReference;
        public DateTime requestTime;
        public byte[] contents;
    }

    public static class FileIoIndicatorManager
    {
        private static int activeWriteCount;
        public static void IncrementActiveWriteCount() => Interlocked.Increment(ref activeWriteCount);
        public static void DecrementActiveWriteCount() => Interlocked.Decrement(ref activeWriteCount);
    }

    public class SaveSystem
    {
        public readonly Dictionary<string, UserProfile> loadedUserProfiles = new Dictionary<string, UserProfile>();
        private readonly Queue<FileOutput> fileOutputQueue = new Queue<FileOutput>();
        private readonly List<Task> activeTasks = new List<Task>();

        public void LoadUserProfiles() => On.RoR2.SaveSystem.Invoke(IL.RoR2.SaveSystem.loadUserProfiles.Target, this);

        private void orig_LoadUserProfiles()
        {
            UserProfile[] userProfiles = ReadUserProfiles();
            for (int i = 0; i < userProfiles.Length; i++)
            {
                UserProfile userProfile = userProfiles[i];
                AddLoadedUserProfile(userProfile);
            }
        }

        /// <summary>Every profile file in cloud storage, or a new profile when there is none.</summary>
        private UserProfile[] ReadUserProfiles()
        {
            var storage = RoR2Application.cloudStorage;
            storage.CreateDirectory("/UserProfiles");
            var userProfiles = storage.EnumerateFiles("/UserProfiles", "*.xml").OrderBy(path => path.FullName).Select(path =>
            {
                var root = XDocument.Parse(storage.ReadAllText(path)).Root;
                return new UserProfile
                {
                    fileName = path.GetName(),
                    keyboardMap = (KeyboardMap)ControllerMap.CreateFromXml(ControllerType.Keyboard, (string)root.Element("KeyboardMap")),
                    mouseMap = (MouseMap)ControllerMap.CreateFromXml(ControllerType.Mouse, (string)root.Element("MouseMap")),
                    joystickMap = (JoystickMap)ControllerMap.CreateFromXml(ControllerType.Joystick, (string)root.Element("JoystickMap"))
                };
            }).ToArray();
            return userProfiles.Length > 0 ? userProfiles : new[] { new UserProfile { fileName = Guid.NewGuid().ToString("N") + ".xml" } };
        }

        public void AddLoadedUserProfile(UserProfile userProfile) => loadedUserProfiles[userProfile.fileName] = userProfile;

        public void EnqueueFileOutput(FileOutput fileOutput)
        {
            lock (fileOutputQueue) fileOutputQueue.Enqueue(fileOutput);
        }

        /// <summary>Writes every queued output to its file.</summary>
        public void ProcessFileOutputQueue()
        {
            lock (fileOutputQueue)
            {
                while (fileOutputQueue.Count > 0)
                {
                    var fileOutput = fileOutputQueue.Dequeue();
                    fileOutput.fileReference.fileSystem.CreateDirectory(fileOutput.fileReference.path.GetDirectory());
                    fileOutput.fileReference.fileSystem.WriteAllBytes(fileOutput.fileReference.path, fileOutput.contents);
                }
            }
        }

        public void AddActiveTask(Task task)
        {
            lock (activeTasks) activeTasks.Add(task);
        }

        public void RemoveActiveTask(Task task)
        {
            lock (activeTasks) activeTasks.Remove(task);
        }
    }

    public class SaveSystemSteam : SaveSystem
    {
        /// <summary>Writes the profile with its maps through the output queue: at once when blocking, else on the next update.</summary>
        public void StartSave(UserProfile userProfile, bool blocking) => On.RoR2.SaveSystemSteam.Invoke((self, profile, block) =>
        {
            // This stub writes only the three controller maps. The game's profile file also holds
            // the rest of the profile.
            var document = new XDocument(new XElement("UserProfile",
                new XElement("KeyboardMap", profile.keyboardMap.ToXmlString()),
                new XElement("MouseMap", profile.mouseMap.ToXmlString()),
                new XElement("JoystickMap", profile.joystickMap.ToXmlString())));
            var stream = new MemoryStream();
            document.Save(stream);
            self.EnqueueFileOutput(new FileOutput { fileReference = new FileReference { path = profile.filePath, fileSystem = profile.fileSystem }, requestTime = DateTime.UtcNow, contents = stream.ToArray() });
            if (block) self.ProcessFileOutputQueue();
            else RoR2Application.onNextUpdate += self.ProcessFileOutputQueue;
        }, this, userProfile, blocking);
    }
}

namespace RoR2.UI
{
    public class MPEventSystem
    {
        /// <summary>The stand-in draws no glyphs.</summary>
        public static void RefreshAllControllerGlyphs() { }
    }
}
