// Stand-in for the engine's own Java side in an Android build (com.unity3d.player.UnityPlayer, with the current
// activity and its application context): UnitySendMessage hands a message from the Java side to a GameObject's
// method on the main thread, at the start of the next frame, as the engine does.
namespace UnityEngine.Android
{
    [JavaClass]
    public static class UnityPlayer
    {
        public static readonly Activity currentActivity = new Activity();

        /// <summary>GameObject.Find(gameObjectName).SendMessage(methodName, message) on the next frame.</summary>
        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            EngineLoop.NextFrame(() =>
            {
                GameObject target = GameObject.Find(gameObjectName);
                if (target == null)
                {
                    Debug.LogError("UnitySendMessage: object " + gameObjectName + " not found");
                    return;
                }

                target.SendMessage(methodName, message);
            });
        }
    }

    [JavaClass]
    public class Activity
    {
        private readonly Context context = new Context();

        public Context getApplicationContext()
        {
            return this.context;
        }
    }

    [JavaClass]
    public class Context
    {
    }
}
