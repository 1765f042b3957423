// Stand-in for the device-info helper's Java classes (…MiscHelp, …MiscActivity): a device is not rebuilt. Network
// type follows Application.internetReachability, the battery is plugged in and full, it is no emulator, and free
// storage is read from the disk that holds the app's folders. Init and the photo/picture choosers answer through
// UnitySendMessage to the receiver that Init names.
using System.IO;
using UnityEngine;
using UnityEngine.Android;

namespace NativeSdks
{
    [JavaClass]
    public class MiscHelp
    {
        internal static string receiver;

        public static void Init(string receiverName)
        {
            receiver = receiverName;
            UnityPlayer.UnitySendMessage(receiver, "OnInitialized", "true");
        }

        /// <summary>"type_rssi": the type is the NetworkReachability value (0 none, 1 mobile, 2 wifi); a full signal.</summary>
        public static string GetNetInfo()
        {
            return (int)Application.internetReachability + "_-50";
        }

        /// <summary>"type_level": type 2 is charging; level from 0 to 1.</summary>
        public static string GetBatteryInfo()
        {
            return "2_1";
        }

        public static bool IsEmulator()
        {
            return false;
        }

        /// <summary>Free bytes of the internal storage.</summary>
        public static long GetReadSystem()
        {
            return FreeBytes(Application.persistentDataPath);
        }

        /// <summary>Free bytes of the external (SD) storage.</summary>
        public static long GetSDReadSystem()
        {
            return FreeBytes(Application.temporaryCachePath);
        }

        public static void SetThreshold(object low, object high)
        {
        }

        public static void Restart()
        {
        }

        public static void RemoveView()
        {
        }

        private static long FreeBytes(string path)
        {
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace;
        }
    }

    [JavaClass]
    public class MiscActivity
    {
        /// <summary>The camera's photo: a blank placeholder file, answered as "1#@#path".</summary>
        public static void TakePhotoChoose()
        {
            Choose("1", "photo.jpg");
        }

        /// <summary>The gallery's picture: a blank placeholder file, answered as "2#@#path".</summary>
        public static void TakePickChoose()
        {
            Choose("2", "pick.jpg");
        }

        private static void Choose(string code, string fileName)
        {
            string path = Path.Combine(Application.temporaryCachePath, fileName);
            Directory.CreateDirectory(Application.temporaryCachePath);
            File.WriteAllBytes(path, new byte[0]);
            UnityPlayer.UnitySendMessage(MiscHelp.receiver, "OnCommanded", code + "#@#" + path);
        }
    }
}
