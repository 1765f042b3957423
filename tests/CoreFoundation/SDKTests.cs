/*
 * Sends commands through SDKManager to the adapters it creates at start-up and checks routing,
 * pending and queued commands, and callbacks. A name of the form "Prefix.name" picks the adapter
 * with that prefix; an adapter without a prefix answers bare names. An adapter's answer arrives
 * only when it calls OnCommanded, here through Complete. That answer goes to the callback of the
 * pending command and to every callback registered for the name. The adapters log into the static
 * CoreTestAdapter.Calls and keep the instance in Last, so the tests can reach the instance the
 * manager created.
 */
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Managers;
using Xunit;

namespace Tests.CoreFoundation
{
    /// <summary>
    /// An SDK adapter that the SDK manager creates at every start-up: it reports ready at once and records the commands
    /// it takes. Commands read "CoreTest.name"; Pay goes to the Command override, Bound to a bound handler, Share to a
    /// method found by name.
    /// </summary>
    public class CoreTestAdapter : SDKAdapter
    {
        /// <summary>
        /// Static, because the manager creates the adapter; the test constructor clears it so that
        /// each test starts empty.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();
        public static CoreTestAdapter Last;

        public override string Prefix => "CoreTest";

        public override int Priority => 100;

        public override bool Initialize()
        {
            Last = this;
            BindCommand("Bound", (name, parameters) => { Calls.Add("bound " + name); return true; });
            // The test later reads "ready" back through App.GetAppArg, so these pairs become app
            // arguments.
            OnInitialized(true, new Dictionary<string, string> { { "CoreTestSdk", "ready" } });
            return true;
        }

        public override bool Command(string name, object[] parameters)
        {
            // Answering false for any other name leaves Share and Bound to the other routes.
            if (name != "Pay")
            {
                return false;
            }

            // parameters[0] is the first argument after the callback, for example 30 in
            // Command("CoreTest.Pay", cb, 30).
            Calls.Add("pay " + parameters[0]);
            return true;
        }

        /// <summary>
        /// Reached by name; the command name fills the first parameter and the command's arguments
        /// fill the rest. "not a number" cannot become count, so that command is refused.
        /// </summary>
        private bool Share(string name, string text, int count)
        {
            Calls.Add("share " + text + " " + count);
            return true;
        }

        /// <summary>
        /// Stands in for the SDK's reply: OnCommanded answers the command that is pending under
        /// that name.
        /// </summary>
        public void Complete(string name, params object[] parameters)
        {
            OnCommanded(name, parameters);
        }
    }

    /// <summary>An adapter without a prefix: it takes only names without a dot.</summary>
    public class CoreTestPlainAdapter : SDKAdapter
    {
        public static CoreTestPlainAdapter Last;

        public override bool Initialize()
        {
            Last = this;
            OnInitialized(true);
            return true;
        }

        /// <summary>
        /// The whole command name "CoreTestLogin" names this method, since the adapter has no
        /// prefix.
        /// </summary>
        private bool CoreTestLogin(string name)
        {
            CoreTestAdapter.Calls.Add("login");
            return true;
        }

        public void Complete(string name)
        {
            OnCommanded(name);
        }
    }

    public class SDKTests : EngineTest
    {
        private readonly List<string> callbacks = new List<string>();

        /// <summary>
        /// StartApp creates the adapters; ResetEnv then sets up a fresh SDK state for the test.
        /// </summary>
        public SDKTests()
        {
            CoreTestAdapter.Calls.Clear();
            StartApp();
            SDKManager.ResetEnv();
        }

        private SDKCommandCallback Callback(string label)
        {
            // Logs "label name args"; with no arguments the joined part is empty, which leaves a
            // trailing space, as in "a CoreTest.Share ".
            return (name, parameters) => callbacks.Add(label + " " + name + " " + string.Join(",", parameters));
        }

        [Fact]
        public void CommandWaitsForTheAdapterToAnswer()
        {
            SDKManager.RegisterCommandCallback("CoreTest.Pay", Callback("always"));

            // The first Pay reaches the adapter with 30. The second arrives while the first is
            // still pending: it answers true, but "pay 40" is never logged and "second" never
            // fires.
            Assert.True(SDKManager.Command("CoreTest.Pay", Callback("first"), 30));
            Assert.True(SDKManager.Command("CoreTest.Pay", Callback("second"), 40));
            // The reply goes to the pending command's own callback first, then to the registered
            // one.
            CoreTestAdapter.Last.Complete("Pay", "paid");
            Assert.True(SDKManager.Command("CoreTest.Pay", Callback("third"), 50));

            Assert.Equal(new[] { "pay 30", "pay 50" }, CoreTestAdapter.Calls);
            Assert.Equal(new[] { "first CoreTest.Pay paid", "always CoreTest.Pay paid" }, callbacks);
            Assert.True(SDKManager.IsInitialized);
            Assert.Equal("ready", App.GetAppArg("CoreTestSdk"));
        }

        [Fact]
        public void QueuedCommandsAnswerInTurn()
        {
            // Queued commands run one at a time: each Complete lets the next one reach the
            // adapter.
            Assert.True(SDKManager.QueueCommand("CoreTest.Share", Callback("a"), "hi", 1));
            Assert.True(SDKManager.QueueCommand("CoreTest.Share", Callback("b"), "yo", 2));
            Assert.True(SDKManager.QueueCommand("CoreTest.Bound", Callback("c")));

            CoreTestAdapter.Last.Complete("Share");
            CoreTestAdapter.Last.Complete("Share");
            // This reply carries the name Share while Bound is pending, and no "c" callback is
            // expected.
            CoreTestAdapter.Last.Complete("Share");

            Assert.Equal(new[] { "share hi 1", "share yo 2", "bound Bound" }, CoreTestAdapter.Calls);
            Assert.Equal(new[] { "a CoreTest.Share ", "b CoreTest.Share " }, callbacks);
        }

        [Fact]
        public void CommandsReachOnlyTheAdapterTheirNameSelects()
        {
            // Refused in turn: an unknown prefix, a bare name with no prefixless adapter to take
            // it, an unknown command, arguments that do not fit Share's parameters, and an empty
            // name.
            Assert.False(SDKManager.Command("CoreTestX.Pay", null, 1));
            Assert.False(SDKManager.Command("Pay", null, 1));
            Assert.False(SDKManager.Command("CoreTest.Missing"));
            Assert.False(SDKManager.Command("CoreTest.Share", null, "hi", "not a number"));
            Assert.False(SDKManager.QueueCommand(string.Empty));
            // A refused command is not left pending: a pending one would answer true.
            Assert.False(SDKManager.Command("CoreTest.Missing"));
            Assert.Empty(CoreTestAdapter.Calls);

            SDKCommandCallback always = Callback("always");
            SDKManager.RegisterCommandCallback("CoreTest.Pay", always);
            Assert.True(SDKManager.UnregisterCommandCallback("CoreTest.Pay", always));
            // Only the first removal finds the callback; once it is gone, a reply for Pay reaches
            // no callback.
            Assert.False(SDKManager.UnregisterCommandCallback("CoreTest.Pay", always));
            CoreTestAdapter.Last.Complete("Pay");
            Assert.Empty(callbacks);
        }

        [Fact]
        public void AdapterWithoutPrefixAnswersUnderTheBareName()
        {
            SDKManager.RegisterCommandCallback("CoreTestLogin", Callback("always"));

            // The one-off callback fires on the reply, and a second command with none still runs
            // login.
            Assert.True(SDKManager.Command("CoreTestLogin", Callback("once")));
            CoreTestPlainAdapter.Last.Complete("CoreTestLogin");
            Assert.True(SDKManager.Command("CoreTestLogin"));

            Assert.Equal(new[] { "login", "login" }, CoreTestAdapter.Calls);
            Assert.Equal(new[] { "once CoreTestLogin ", "always CoreTestLogin " }, callbacks);
        }
    }
}
