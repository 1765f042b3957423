using System;
using System.Collections.Generic;
using System.IO;
using CoreFoundation;
using CoreFoundation.Managers;
using Example;
using NativeSdks;
using Tests.CoreFoundation.Assets;
using UnityEngine;
using UnityEngine.Android;
using Xunit;
using YunvaIM;
using Account37SDK = SDKs.Account37SDK;

namespace Tests.SDKs
{
    /// <summary>The SDK adapters as SDKManager starts them, each talking to its native SDK's stand-in.</summary>
    public class AdapterTests : SdkTest
    {
        [Fact]
        public void AccountLoginAndPayAnswerThroughTheAccountSdk()
        {
            StartApp();

            // The adapter takes its bundle identifier from the account activity's package name and
            // also publishes it as the BundleIdentifier app arg.
            Assert.Equal(GameAccountActivity.PackageName, Account37SDK.bundleIdentifier);
            Assert.Equal(GameAccountActivity.PackageName, App.GetAppArg("BundleIdentifier"));
            // Replies are a success flag followed by the SDK's JSON payload.
            Assert.Equal(new object[] { true, "{\"uid\":\"player1\"}" }, Command("Account.login", "player1"));
            // Payment fails with paid false until the activity reports it paid.
            Assert.Equal(new object[] { false, "{\"order\":\"order1\",\"paid\":false}" }, Command("Account.pay", "order1"));

            GameAccountActivity.PaymentPaid = true;
            Assert.Equal(new object[] { true, "{\"order\":\"order2\",\"paid\":true}" }, Command("Account.pay", "order2"));
        }

        [Fact]
        public void DeviceInfoAnswersEachQuery()
        {
            StartApp();

            Assert.Equal(new object[] { (int)NetworkReachability.ReachableViaLocalAreaNetwork, -50f }, Command("Misc.NetInfo"));
            Assert.Equal(new object[] { 2, 1f }, Command("Misc.BatteryInfo"));
            Assert.Equal(new object[] { false }, Command("Misc.IsEmulator"));
            // The reply is unboxed as long, so the adapter must answer with a long; a boxed int
            // would throw here.
            Assert.True((long)Command("Misc.GetReadSystem")[0] > 0);
            Assert.True((long)Command("Misc.GetSDReadSystem")[0] > 0);
            Assert.Equal(new object[] { true }, Command("Misc.RemoveView"));
            Assert.Equal(new object[] { true }, Command("Misc.Threshold", 20, 80));
            Assert.Equal(new object[] { true }, Command("Misc.Restart"));
            // Each choose call must write its own file, so the two paths differ.
            string photo = (string)Command("Misc.TakePhotoChoose")[0];
            string picture = (string)Command("Misc.TakePickChoose")[0];
            Assert.True(File.Exists(photo));
            Assert.True(File.Exists(picture));
            Assert.NotEqual(photo, picture);
        }

        [Fact]
        public void PushKeepsTheRegistrationTagsAndAliasAndSendsNotifications()
        {
            StartApp();
            List<object> aliasReplies = new List<object>();
            // AddAlias answers twice: at once from Command, and later through the registered
            // callback, which runs only on the next frame.
            SDKManager.RegisterCommandCallback("UMeng.AddAlias", (n, p) => aliasReplies.Add(p[0]));

            Assert.Equal(umengActivity.getRegistrationId(), Command("UMeng.GetRegistrationId")[0]);
            Assert.Equal(new object[] { true }, Command("UMeng.AddTags", "vip"));
            // Tags accumulate, and deleting one removes only that tag.
            Command("UMeng.AddTags", "beta");
            Assert.Equal(new object[] { true }, Command("UMeng.DeleteTags", "vip"));
            Assert.Equal(new object[] { "beta" }, Command("UMeng.GetTags"));
            Assert.Equal(new object[] { true }, Command("UMeng.AddAlias", "player1", "uid"));
            EngineLoop.Frame();
            // The callback payload joins the alias type and the alias as "uid:player1".
            Assert.Equal(new object[] { true, "uid:player1" }, aliasReplies);

            Assert.Equal(new object[] { true }, Command("UMeng.SendNotification", "title", "text"));
            Assert.Equal(new object[] { true }, Command("UMeng.NotificationUnicast", "token", "title", "text", "ticker"));
            // Both sends are recorded, and the unicast keeps its four arguments in order.
            Assert.Equal(2, umengActivity.Notifications.Count);
            Assert.Equal(new object[] { "token", "title", "text", "ticker" }, umengActivity.Notifications[1]);
        }

        [Fact]
        public void VoiceRecordsSendsPlaysAndSetsTheLanguage()
        {
            StartApp();
            Assert.Equal(new object[] { 0, string.Empty }, Command("Voice.Login", "uid1", "nick"));
            Assert.True(YunVaImSDK.instance.LoggedIn);

            // BeginRecord answers with an empty array; the record itself arrives at EndRecord.
            Assert.Equal(new object[0], Command("Voice.BeginRecord", (int)yvspeech.speech_file_and_url, "chat"));
            EngineLoop.Frames(60);
            object[] record = Command("Voice.EndRecord");
            string url = (string)record[0];
            // The second element grows with recording time: 60 frames give 2, and 30 frames give
            // 1.
            Assert.Equal(new object[] { url, 2, (int)yvspeech.speech_file_and_url, string.Empty, "chat", 0 }, record);
            // The url is a file URI whose local path exists on disk.
            Assert.True(File.Exists(new Uri(url).LocalPath));

            Assert.Equal(new object[0], Command("Voice.BeginRecord", (int)yvspeech.speech_url, "chat"));
            EngineLoop.Frames(30);
            Assert.Equal(1, Command("Voice.EndRecord")[1]);
            Command("Voice.BeginRecord", (int)yvspeech.speech_url, "chat");
            // Cancel ends the running record without producing a record.
            Assert.Equal(new object[0], Command("Voice.Cancel"));

            object[] played = null;
            // Play answers only when playback ends: the 60-frame recording has not finished after
            // 30 frames but has after 61.
            SDKManager.Command("Voice.Play", (n, p) => played = p, url);
            EngineLoop.Frames(30);
            Assert.Null(played);
            EngineLoop.Frames(31);
            Assert.Equal(new object[] { 0, url }, played);

            played = null;
            SDKManager.Command("Voice.Play", (n, p) => played = p, url);
            // Stop ends playback early, and the Play callback still fires with the same reply on
            // the next frame.
            Assert.Equal(new object[0], Command("Voice.Stop"));
            EngineLoop.Frame();
            Assert.Equal(new object[] { 0, url }, played);

            // The null middle argument is passed through, and "zh-tw" selects the traditional
            // output language.
            Assert.Equal(new object[0], Command("Voice.SetLanguage", "en", null, "zh-tw"));
            Assert.Equal(Yvimspeech_language.im_speech_en, YunVaImSDK.instance.Language);
            Assert.Equal(yvimspeech_outlanguage.im_speechout_traditional, YunVaImSDK.instance.OutLanguage);
            Assert.Equal(new object[0], Command("Voice.Logout"));
            Assert.False(YunVaImSDK.instance.LoggedIn);
        }

        [Fact]
        public void CrashReporterIsConfiguredWithTheChannelAndTheBundleVersion()
        {
            using (BundleFolders folders = new BundleFolders())
            {
                BundleSet set = new BundleSet();
                set.Add("ui", BundleSet.Default, "1", "ui/title.txt");
                // The crash reporter's version comes from the version written with the builtin
                // bundles.
                set.Write(folders.Builtin, "1.2.3");
                StartApp(LauncherData(BundleLoaderClass, "\"argsKey\":[\"ChannelName\"],\"argsVal\":[\"37\"]"));

                Assert.Equal("37", BuglyAgent.Channel);
                Assert.Equal("1.2.3", BuglyAgent.Version);
            }
        }

        [Fact]
        public void SkipSdkStartsTheAppWithoutAdapters()
        {
            // With SkipSDK no adapter object is created under Launcher, and every command is
            // refused.
            StartApp(LauncherData(setting: "\"argsKey\":[\"SkipSDK\"],\"argsVal\":[\"true\"]"));

            Assert.False(SDKManager.IsInitialized);
            Assert.Equal(0, GameObject.Find("Launcher").transform.childCount);
            Assert.False(SDKManager.Command("Account.login", null, "player1"));
        }

        [Fact]
        public void AdapterThatFailsToInitializeEndsStartupWithFailed()
        {
            string channel = Account37SDK.channelName;
            // An empty channel name makes the account adapter fail to initialize. The field is
            // static, so the finally block restores it for other tests.
            Account37SDK.channelName = string.Empty;
            try
            {
                using (LauncherEvents events = new LauncherEvents())
                {
                    FirstScene.Build();
                    EngineLoop.Frames(30);

                    // A failed adapter ends startup with Failed, and neither the app nor
                    // SDKManager counts as initialized.
                    Assert.Equal(new[] { "Preparing", "Prepared", "Failed" }, events.Steps);
                    Assert.False(App.IsInitialized);
                    Assert.False(SDKManager.IsInitialized);
                    Assert.Null(GameObject.Find("MiscMsgObj"));
                }
            }
            finally
            {
                Account37SDK.channelName = channel;
            }
        }

        [Fact]
        public void CommandThatNoAdapterTakesIsRefusedAndNotKeptPending()
        {
            StartApp();
            bool called = false;

            // The second identical call is refused too, and no frame ever runs the callback, so a
            // refused command is not queued.
            Assert.False(SDKManager.Command("Account.noSuchMethod", (n, p) => called = true));
            Assert.False(SDKManager.Command("Account.noSuchMethod", (n, p) => called = true));
            EngineLoop.Frames(2);
            Assert.False(called);
        }

        [Fact]
        public void AccountReplyWithAnEmptyPayloadGivesAnEmptyString()
        {
            StartApp();
            List<object[]> replies = new List<object[]>();
            SDKManager.RegisterCommandCallback("Account.logout", (n, p) => replies.Add(p));

            // Nothing follows the last "#@#", and the reply carries an empty string in place of
            // the missing payload.
            UnityPlayer.UnitySendMessage("Account37SDKReceiver", "OnCommanded", "name=logout#@#result=true#@#");
            EngineLoop.Frame();

            Assert.Equal(new[] { new object[] { true, string.Empty } }, replies);
        }
    }
}
