/*
 * Bridges an account SDK on Android. Outgoing calls go to static methods on a Java object, and
 * replies come back as strings to a receiver GameObject whose behaviour passes them to
 * TouchInitialized and TouchCommanded. Arguments travel both ways as key=value pairs joined by the
 * #@# delimiter. Initialize creates the receiver under the Launcher object before calling init,
 * passing the receiver's name among the arguments.
 */
using System.Collections.Generic;
using System.Text;
using CoreFoundation.Managers;
using UnityEngine;

namespace SDKs
{
	/// <summary>
	/// 平台账号SDK
	/// </summary>
	public class Account37SDK : SDKAdapter
	{
		public override int Priority
		{
			get
			{
				return 1;
			}
		}

		public override string Prefix
		{
			get
			{
				return "Account";
			}
		}

		/// <summary>
		/// 初始化SDK
		/// </summary>
		public override bool Initialize()
		{
            var receiver = new GameObject(receiverName);
            var parent = GameObject.Find("Launcher");
            receiver.transform.parent = parent.transform;
			var behavior = receiver.AddComponent<Account37SDKBehaviour>();
			behavior.SDK = this;

			var dict = new Dictionary<string, string>();
			dict.Add("receiver", receiverName);
			dict.Add("channelName", channelName);
			dict.Add("GID", GID);
			// With the default statics this yields
			// receiver=Account37SDKReceiver#@#channelName=37#@#GID=21, in the dictionary's
			// enumeration order.
			string args = DictToArgs(dict);
            return Call<bool>("init", delimiter, args);
		}

        public  override bool Command(string name, object[] parameters)
		{
			var methodName = name;
			// Keeps only the second dotted segment: Account.login calls login, and a.b.c also
			// calls b.
			if (name.Contains("."))
				methodName = name.Split('.')[1];
            return Call<bool>(methodName, parameters);
		}

        public override void Shutdown()
		{
			Call<bool>("shutdown", string.Empty);
		}

		public void TouchInitialized(string argsContent)
		{
            Debug.LogErrorFormat("PWTest:TouchInitialized: {0}", argsContent);
			var argsDict = ArgsToDict(argsContent);
			// Both result and BundleIdentifier must be present, since a missing key throws from
			// the dictionary indexer.
			var result = System.Convert.ToBoolean(argsDict["result"]);
            bundleIdentifier = System.Convert.ToString(argsDict["BundleIdentifier"]);

			base.OnInitialized(result, argsDict);
		}

		public void TouchCommanded(string argsContent)
		{
			var extendArgs = argsContent;
			var args = string.Empty;

			// Splits at the last delimiter: name=login#@#result=true#@#payload gives name login,
			// result true and args payload; without a delimiter the whole string is parsed and
			// args stays empty.
			var index = argsContent.LastIndexOf(delimiter);
			if (index != -1)
			{
				extendArgs = argsContent.Substring(0, index);
				args = argsContent.Substring(extendArgs.Length + delimiter.Length);
			}

			var argumentDict = ArgsToDict(extendArgs);
			var name = argumentDict["name"];
			var result = System.Convert.ToBoolean(argumentDict["result"]);

			base.OnCommanded(name, result, args);
		}
      
        public static string bundleIdentifier;

        private UnityEngine.AndroidJavaObject javaObject;
        private UnityEngine.GameObject receiverRoot;

		/// <summary>
		/// Shared by DictToArgs, ArgsToDict and the split in TouchCommanded.
		/// </summary>
		public static readonly string delimiter = "#@#";
        public static readonly string receiverName = "Account37SDKReceiver";
        public static string channelName = "37";
        public static string GID = "21";
        public static string changeType = "1";


        protected T Call<T>(string method, params object[] args)
        {
            // The Java instance is fetched on the first call and cached; any exception is logged
            // and default(T) returned, so a failed bool call reads as false.
            try
            {
                if (null == javaObject)
                {
                    var javaClass = new UnityEngine.AndroidJavaClass("com.melvalio.new37.GameAccountActivity");
                    javaObject = javaClass.GetStatic<UnityEngine.AndroidJavaObject>("instance");
                }

                return javaObject.CallStatic<T>(method, args);
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex.Message);
            }

			return default(T);
        }

		protected string DictToArgs(Dictionary<string, string> dict)
		{
			var builder = new StringBuilder();

			var enumerator = dict.GetEnumerator();
			while (enumerator.MoveNext())
			{
				// The delimiter goes only between pairs, never leading or trailing.
				if (builder.Length != 0)
					builder.Append(delimiter);

				builder.AppendFormat("{0}={1}", enumerator.Current.Key, enumerator.Current.Value);
			}

			return builder.ToString();
		}

		protected Dictionary<string, string> ArgsToDict(string args)
		{
			var dict = new Dictionary<string, string>();
			var array = args.Split(new string[] { delimiter }, System.StringSplitOptions.None);
			for (int i = 0; i < array.Length; ++i)
			{
				var entry = array[i];
				var keyValue = entry.Split('=');
				// Entries with no '=' or more than one, or with an empty key, are skipped with a
				// warning, so a value containing '=' is lost; empty input yields an empty
				// dictionary.
				if (keyValue.Length != 2 || string.IsNullOrEmpty(keyValue[0]))
				{
					Debug.LogWarningFormat("The argument format error: {0}", entry);
					continue;
				}

				var key = keyValue[0];
				// A repeated key keeps its first value.
				if (dict.ContainsKey(key))
				{
					Debug.LogWarningFormat("The argument already exist: {0}", entry);
					continue;
				}

				var value = keyValue[1];
				dict.Add(key, value);
			}

			return dict;
		}
	}
}
