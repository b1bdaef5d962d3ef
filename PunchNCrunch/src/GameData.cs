/*
 * Holds the game's settings and progress in static fields and saves them as XML under the engine's
 * writable file system. Setting volumes or texture quality through their properties forwards the
 * value to the sound or texture system. The difficulty values are recomputed on every read from
 * SkillMode, GameMode, Round and the length of Locked. Save serializes into memory and passes the
 * bytes to SaveBackup, which first copies the previous file to a .bak file. Load takes the first
 * file it finds among the debug, user, backup and shipped copies, and on error falls back to the
 * backup or the shipped data.
 */
namespace PunchNCrunch {
  using System;
  using System.Collections;
  using System.IO;
  using System.Reflection;
  using System.Security.Cryptography;
  using Purple;
  using Purple.Graphics;
  using Purple.Graphics.Core;
  using Purple.IO;
  using Purple.Math;
  using Purple.Serialization;
  using Purple.Tools;
  using Purple.Scripting.Resource;
  using Purple.Security;
  using Purple.Sound;

  public class GameData {
    public const string PackageGuidString = "{8481C5C8-8810-4992-93E3-52F828013A0A}";
    public static string PlayerName;
    public static GameMode GameMode;
    public static Guid    PackageGuid;
    public static int     Round;
    public static string  HighscoreUrl;
    /// <summary>
    /// Load switches this to German when the -german argument is given, and the value also picks
    /// which text file Load reads.
    /// </summary>
    public static string  Language    = "English";
    public static bool    EnableAI    = false;
    public static bool    EnableDebug = false;

    public static bool      CameraWobble;
    public static bool      DamageLight;
    public static bool      ShowFoolscap;
    public static SkillMode SkillMode;
    public static ShadowMode Shadow;
    public static bool      UseSkinning;
    public static bool      ShowBubbles;
    public static ISoundObject CurrentMusic;
    /// <summary>
    /// There is one flag per challenge enemy, and its length defines ChallengeEnemies, so Load must
    /// fill it before difficulty values or FillEnemies are used.
    /// </summary>
    public static bool[]    Locked;

    private static IFileSystem writeFileSystem;
    public static float        textureQuality = 1.0f;
    public static int          ShadowSize;
    public static float        RoundTime;
    public static float        DamageFactor;
    public static int          GestureParticles;
    public static int          GestureEmitterCount;
    public static int          LineParticles;
    public static int          LineEmitterCount;
    private static float musicVolume;
    private static float soundVolume;
    private static Random random = new Random();
    /// <summary>
    /// Load replaces this with a newly read object, so any reference taken before loading still
    /// points at the old instance.
    /// </summary>
    public static GraphicsSettings Settings = new GraphicsSettings();
    private static Version version;

    public static string PassPhrase {
      get { return "PASSPHRASE_PLACEHOLDER"; }
    }

    public static int ChallengeEnemies {
      get { return Locked.Length; }
    }

    static float BaseDifficulty(SkillMode skillMode) {
      switch (SkillMode) {
        case SkillMode.Rookie:
          return 0.25f;
        case SkillMode.Medium:
          return 0.52f;
        case SkillMode.Profi:
          return 0.77f;
        default:
          throw new NotSupportedException("SkillMode: " + SkillMode);
      }
    }

    /// <summary>
    /// In single mode this is just the skill base: Rookie 0.25, Medium 0.52, Profi 0.77.
    /// </summary>
    public static float GetDifficultyFactor() {
      float diff = BaseDifficulty(SkillMode);
      if (GameMode == GameMode.Single)
        return diff;
      else
        return diff - 0.1f + (0.55f - 0.1f) * Round / ChallengeEnemies;
    }

    public static IFileSystem FileSystem {
      get { return Engine.Instance.FileSystem; }
    }

    /// <summary>
    /// The folder is created on first use and cached, so every save and load shares the same
    /// "/foolscap/PunchNCrunch/" root.
    /// </summary>
    public static IFileSystem WriteFileSystem {
      get {
        if (writeFileSystem == null)
          writeFileSystem = new Folder(Engine.Instance.WriteFileSystem, "/foolscap/PunchNCrunch/");
        return writeFileSystem;
      }
    }

    /// <summary>
    /// Load writes the backing field directly, so TextureManager only receives the value when this
    /// setter runs.
    /// </summary>
    public static float TextureQuality {
      get { return textureQuality; }
      set {
        textureQuality = value;
        TextureManager.Instance.TextureQuality = value;
      }
    }

    /// <summary>
    /// A higher difficulty recovers power more slowly; a factor of 0.52 gives 4.5 - 0.52 = 3.98.
    /// </summary>
    public static float PowerRecovery {
      get { 
        float diff = GetDifficultyFactor();
        return 4.5f - diff * 1.0f;
      }
    }
    public static float HealthRecovery {
      get { return 0.5f; }
    }

    /// <summary>
    /// With a factor of 0.52, MinExtra is 5 + 6.24 = 11.24 and MaxExtra is 21.24. The two always
    /// stay 10 apart.
    /// </summary>
    public static float MinExtra {
      get { 
        float diff = GetDifficultyFactor();
        return 5.0f + diff * 12.0f;
      }
    }
    public static float MaxExtra {
      get {
        float diff = GetDifficultyFactor();
        return 15.0f + diff * 12.0f ;
      }
    }

    /// <summary>
    /// Load assigns musicVolume and soundVolume directly, so Sounds keeps its old volumes until
    /// these setters are used.
    /// </summary>
    public static float MusicVolume {
      get { return musicVolume; }
      set {
        musicVolume = value;
        Sounds.MusicVolume = value;
      }
    }
    public static float SoundVolume {
      get { return soundVolume; }
      set {
        Sounds.SoundVolume = value;
        soundVolume = value;
      }
    }

    public static Random Random {
      get { return random; }
    }

    /// <summary>
    /// Read once from the executing assembly and cached.
    /// </summary>
    public static Version Version {
      get {
        if (version == null)
          version = Assembly.GetExecutingAssembly().GetName().Version;
        return version;
      }
    }

    static ArrayList enemies;
    public static ArrayList Enemies {
      get { return enemies; }
    }
    /// <summary>
    /// Takes the first boxers up to the number of lock flags. For example, 8 boxers with 6 flags
    /// keep boxers 0 to 5. Each call replaces the list.
    /// </summary>
    public static void FillEnemies(Boxer[] boxers) {
      enemies = new ArrayList();
      for (int i = 0; i < Math.Min(ChallengeEnemies, boxers.Length); i++)
        enemies.Add(boxers[i]);
    }

    /// <summary>
    /// Gives the enemy's special-move limit for the skill setting; any other skill mode throws.
    /// </summary>
    public static int MaxEnemySpecialMoves() {
      switch (SkillMode) {
        case SkillMode.Rookie:
          return 3;
        case SkillMode.Medium:
          return 5;
        case SkillMode.Profi:
          return 7;
        default:
          throw new Exception("SkillMode: " + SkillMode);
      }
    }

    /// <summary>
    /// Saves straight away so the unlock survives a restart; an index outside Locked throws before
    /// anything is saved.
    /// </summary>
    public static void Unlock(int index) {
      Locked[index] = false;
      Save();
    }

    public static RijndaelManaged CreateCipher() {
      RijndaelManaged rm = new RijndaelManaged();
      return rm;
    }

    /// <summary>
    /// Writes the graphics settings, options and game settings as nested XML objects in memory.
    /// Load reads the same names and nesting back. Any failure is only logged, so the game keeps
    /// running with unsaved state.
    /// </summary>
    public static void Save() {
      try {
        MemoryStream memoryStream = new MemoryStream();
        SerializeStream ss = new SerializeStream(new XmlSerializeCodec(), memoryStream, true);

        ss.EnterObject("GameData");
        ss.WriteAsObject("GraphicsSettings", Settings);
        ss.EnterObject("Options");
        ss.Write("Shadow", Shadow.ToString());
        ss.Write("MusicVolume", MusicVolume);
        ss.Write("SoundVolume", SoundVolume);
        ss.Write("TextureQuality", textureQuality);
        ss.WriteEnum("SkillMode", SkillMode);
        ss.LeaveObject();
        ss.EnterObject("GameSettings");
        ss.Write("HighscoreUrl", HighscoreUrl);
        ss.Write("ShadowSize", ShadowSize);
        ss.Write("GestureParticles", GestureParticles);
        ss.Write("GestureEmitterCount", GestureEmitterCount);
        ss.Write("LineParticles", LineParticles);
        ss.Write("LineEmitterCount", LineEmitterCount);
        ss.WriteAsObject("Locked", Locked);
        ss.LeaveObject();
        ss.LeaveObject();
        ss.Close();

        SaveBackup("data/GameData.dat", memoryStream);
      } catch (Exception ex) {
        Log.Warning("Couldn't save GameData!" + ex.ToString());
      }
    }

    /// <summary>
    /// Copies the existing file to fileName + ".bak" before overwriting it, and creates the target
    /// folder if needed.
    /// </summary>
    public static void SaveBackup(string fileName, MemoryStream ms) {
      if (WriteFileSystem.Exists(fileName))
        WriteFileSystem.Copy(fileName, fileName + ".bak", true);
      if (!WriteFileSystem.ExistsDirectory(Purple.IO.Path.GetFolder(fileName)))
        WriteFileSystem.CreateDirectory(Purple.IO.Path.GetFolder(fileName));

      using (Stream s = WriteFileSystem.Create(fileName)) {
        // GetBuffer can return more bytes than were written, so only the first Length bytes are
        // copied out.
        s.Write(ms.GetBuffer(), 0, (int)ms.Length);
      }
    }

    /// <summary>
    /// Unlike SaveBackup, this keeps no .bak copy; the bytes pass through a Rijndael encryptor
    /// built from PassPhrase.
    /// </summary>
    public static void SaveSecure(string fileName, MemoryStream ms) {
      if (!WriteFileSystem.ExistsDirectory(Purple.IO.Path.GetFolder(fileName)))
        WriteFileSystem.CreateDirectory(Purple.IO.Path.GetFolder(fileName));

      using (Stream s = WriteFileSystem.Create(fileName)) {
        ICryptoTransform ct = KeyGenerator.CreateEncryptor(CreateCipher(), PassPhrase);
        CryptoStream cs = new CryptoStream(s, ct, CryptoStreamMode.Write);
        cs.Write(ms.GetBuffer(), 0, (int)ms.Length);
        cs.Close();
      }
    }

    /// <summary>
    /// Reads the whole file into memory and closes it, then returns a decrypting stream over the
    /// copy. Disposing the returned stream also closes the memory copy.
    /// </summary>
    public static Stream OpenEncrypted(IFileSystem fs, string fileName) {
      MemoryStream ms = new MemoryStream();
      using (Stream s = fs.Open(fileName)) {
        StreamHelper.Copy(s, ms, 16384);
      }
      // The copy leaves the position at the end, so it must be rewound or decryption would read
      // nothing.
      ms.Position = 0;

      {
        ICryptoTransform ct = KeyGenerator.CreateDecryptor(CreateCipher(), PassPhrase);
        CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Read);
        return cs;
      }
    }

    static void LoadGameData(IFileSystem fs, string fileName, bool encrypted) {
      if (encrypted) {
        using (Stream s = OpenEncrypted(fs, fileName)) {
          SerializeStream ss = new SerializeStream(new XmlSerializeCodec(), s, false);
          Load(ss);
        }
      } else {
        using (Stream s = fs.Open(fileName)) {
          SerializeStream ss = new SerializeStream(new XmlSerializeCodec(), s, false);
          Load(ss);
        }
      }
    }

    /// <summary>
    /// The language is applied and its text file loaded before the save data, so the texts are
    /// available even if loading fails.
    /// </summary>
    public static void Load() {
      foreach (string s in Environment.GetCommandLineArgs())
        if (s.ToLower() == "-german")
          Language = "German";

      // These values only survive when no file is loaded, because a successful load replaces
      // Settings.
      Settings.Width  = 320;
      Settings.Height = 200;

      Texts.Instance.Language = Language;
      Texts.Instance.AddFile("data/" + Language + ".xml");

      try {
        // In debug mode the shipped copy wins over the user's save.
        if (EnableDebug && FileSystem.Exists("data/GameData.dat")) {
          LoadGameData(FileSystem, "data/GameData.dat", false);
        } else if (WriteFileSystem.Exists("data/GameData.dat")) {
          LoadGameData(WriteFileSystem, "data/GameData.dat", false);
        } else if (WriteFileSystem.Exists("data/GameData.dat.bak")) {
          LoadGameData(WriteFileSystem, "data/GameData.dat.bak", false);
        // We load from content-pipeline if we can't find a settings file
        } else if (FileSystem.Exists("data/GameData.dat")) {
          LoadGameData(FileSystem, "data/GameData.dat", false);
        }
      } catch (Exception ex) {
        // The first recovery step restores the backup over the main file and loads it again.
        Log.Warning("Couldn't load GameData.xml!" + Environment.NewLine + ex.ToString());
        try {
          if (WriteFileSystem.Exists("data/GameData.dat.bak")) {
            WriteFileSystem.Copy("data/GameData.dat.bak", "data/GameData.dat", true);
            LoadGameData(WriteFileSystem, "data/GameData.dat", false);
          }
        } catch (Exception ex2) {
          Log.Warning("Couldn't load GameData.xml.bak!" + Environment.NewLine + ex2.ToString());
          // This last fallback to the shipped data sits outside any try, so an error here escapes
          // Load.
          LoadGameData(FileSystem, "data/GameData.dat", false);
        }
      }
    }

    /// <summary>
    /// Reads back in the same order and nesting that Save writes.
    /// </summary>
    static void Load(SerializeStream ss) {
      ss.EnterObject("GameData");
      Settings = (GraphicsSettings)ss.ReadObject("GraphicsSettings");
      ss.EnterObject("Options");
      Shadow = (ShadowMode)ss.ReadEnum("Shadow", typeof(ShadowMode));
      musicVolume = ss.ReadFloat("MusicVolume");
      soundVolume = ss.ReadFloat("SoundVolume");
      textureQuality = ss.ReadFloat("TextureQuality");
      SkillMode = (SkillMode)ss.ReadEnum("SkillMode", typeof(SkillMode));
      ss.LeaveObject();
      ss.EnterObject("GameSettings");
      HighscoreUrl = ss.ReadString("HighscoreUrl");
      ShadowSize = ss.ReadInt("ShadowSize");
      GestureParticles = ss.ReadInt("GestureParticles");
      GestureEmitterCount = ss.ReadInt("GestureEmitterCount");
      LineParticles = ss.ReadInt("LineParticles");
      LineEmitterCount = ss.ReadInt("LineEmitterCount");
      Locked = (bool[])ss.ReadObject("Locked");
      // A missing flag array is only logged; Locked stays null.
      if (Locked == null)
        Log.Warning("Locked == null!");
      ss.LeaveObject();
      ss.LeaveObject();
      ss.Close();
    }
  }
}
