/*
 * Passes local notification requests to callbacks supplied through SetImpl; until they are set,
 * Push and Clean do nothing and return false.
 */
using UnityEngine;
using System;

namespace CoreFoundation.Utilities
{
	public static class AppNotification
	{
		static Func<bool> cleanImpl;
		static Func<string, DateTime, bool, bool> pushImpl;

		public static void SetImpl(Func<string, DateTime, bool, bool> pushImpl, Func<bool> cleanImpl)
		{
			AppNotification.cleanImpl = cleanImpl;
			AppNotification.pushImpl = pushImpl;
		}

		public static void Push(string message, int hour, bool repeatDay)
		{
			var nowYear = DateTime.Now.Year;
			var nowMonth = DateTime.Now.Month;
			var nowDay = DateTime.Now.Day;
			// Builds today's date at the given hour and minute zero, even if that hour has already
			// passed today. An hour outside 0 to 23 makes the DateTime constructor throw.
			var triggerTime = new DateTime(nowYear, nowMonth, nowDay, hour, 0, 0);
			Push(message, triggerTime, repeatDay);
		}

		public static bool Push(string message, DateTime dataTime, bool repeatDay)
		{
			if (null != pushImpl)
			{
				return pushImpl(message, dataTime, repeatDay);
			}
			else
			{
				return false;
			}
		}

		public static bool Clean()
		{
			if (null != cleanImpl)
			{
				return cleanImpl();
			}
			else
			{
				return false;
			}
		}
	}
}
