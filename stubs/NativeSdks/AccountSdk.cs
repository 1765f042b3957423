// Stand-in for the account and payment SDK's Java activity (…GameAccountActivity), a sign-in and billing service
// that is not rebuilt: it accepts each call and answers through UnitySendMessage to the receiver that init names,
// "name=<method>#@#result=<bool>#@#<payload>". Sign-in succeeds; payment answers unpaid unless a test's own call
// sets PaymentPaid (init clears it).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Android;

namespace NativeSdks
{
    [JavaClass]
    public class GameAccountActivity
    {
        public static readonly GameAccountActivity instance = new GameAccountActivity();

        /// <summary>The package the stand-in reports as the app's bundle identifier.</summary>
        public const string PackageName = "com.example.game";

        /// <summary>Stand-in only: whether payment answers paid; only a test sets it.</summary>
        public static bool PaymentPaid;

        private static string delimiter = "#@#";
        private static string receiver;

        public static bool init(string argsDelimiter, string args)
        {
            delimiter = argsDelimiter;
            PaymentPaid = false;
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (string entry in args.Split(new[] { delimiter }, System.StringSplitOptions.None))
            {
                string[] keyValue = entry.Split('=');
                dict[keyValue[0]] = keyValue.Length > 1 ? keyValue[1] : string.Empty;
            }

            if (!dict.TryGetValue("receiver", out receiver))
            {
                return false;
            }

            UnityPlayer.UnitySendMessage(receiver, "OnInitialized", "result=true" + delimiter + "BundleIdentifier=" + PackageName);
            return true;
        }

        public static bool login(params object[] args)
        {
            string account = args.Length > 0 ? System.Convert.ToString(args[0]) : "guest";
            return Answer("login", true, "{\"uid\":\"" + account + "\"}");
        }

        public static bool pay(params object[] args)
        {
            string order = args.Length > 0 ? System.Convert.ToString(args[0]) : string.Empty;
            return Answer("pay", PaymentPaid, "{\"order\":\"" + order + "\",\"paid\":" + (PaymentPaid ? "true" : "false") + "}");
        }

        public static bool shutdown(string unused)
        {
            receiver = null;
            return true;
        }

        private static bool Answer(string name, bool result, string payload)
        {
            if (receiver == null)
            {
                return false;
            }

            UnityPlayer.UnitySendMessage(receiver, "OnCommanded", "name=" + name + delimiter + "result=" + (result ? "true" : "false") + delimiter + payload);
            return true;
        }
    }
}
