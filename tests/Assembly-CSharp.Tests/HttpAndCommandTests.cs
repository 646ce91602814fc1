/*
 * These tests run XHttpManager and WebCommu on the test engine's frame loop. The HTTP tests start
 * a local WebServer that serves a canned reply for each host and path, and they send requests
 * through a manager component placed on a new GameObject. Engine.RunUntil then pumps frames until
 * the callbacks have fired, and the tests check the request lines and bodies that the server
 * recorded. The command tests create WebCommu, feed it strings of the form "number#@data" and read
 * the listener calls, PlayerPrefs and the Output log of calls to the Android side and the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneBex.Runtime;
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests
{
    /// <summary>Job 10: the HTTP manager. Job 3: the page/Android command channel of WebCommu.</summary>
    public class HttpAndCommandTests : EngineTest
    {
        /// <summary>
        /// The manager sends these two fields as parameters or as a body; the assertions expect
        /// them in declaration order, as "uid=1&amp;cid=7".
        /// </summary>
        [Serializable]
        public class Query
        {
            public int uid = 1;
            public string cid = "7";
        }

        /// <summary>
        /// The value mixes '&amp;', '=', a space and non-ASCII characters so the GET test can check
        /// that each one is percent-encoded, with the non-ASCII characters encoded as UTF-8 bytes.
        /// </summary>
        public class Words
        {
            public string name = "A&B=C 隧道";
        }

        /// <summary>
        /// Serialised as {"x":3,"name":"a"} in the command test; the failure test uses it as a POST
        /// body.
        /// </summary>
        public class Payload
        {
            public int x = 3;
            public string name = "a";
        }

        // As AppU3DCommu and LoadOneSecens create it.
        static XHttpManager NewManager()
        {
            // The object is named after the component type.
            return new GameObject(typeof(XHttpManager).Name).AddComponent<XHttpManager>();
        }

        [Fact]
        public void GetAndPostSendTheirFieldsAndHandTheReplyToTheCallback()
        {
            using (var web = new WebServer())
            {
                // The server records each request as the method plus host, path and query, without
                // the scheme, as the assertions below show.
                web.Serve("svc.example/api/list", "[1,2]");
                web.Serve("svc.example/api/save", "saved");
                var manager = NewManager();
                var replies = new List<string>();
                // With Get, the fields of the object become the query string.
                manager.Get("https://svc.example/api/list", new Query(), replies.Add, e => replies.Add("fail " + e));
                // These two Post calls differ only in the last argument; the server must receive
                // one JSON body and one form-encoded body, checked by the two Bodies assertions.
                manager.Post("https://svc.example/api/save", new Query(), replies.Add, e => replies.Add("fail " + e));
                manager.Post("https://svc.example/api/save", new Query(), replies.Add, e => replies.Add("fail " + e), false);

                manager.Get("https://svc.example/api/list", new Words(), replies.Add, e => replies.Add("fail " + e));

                // The four replies may come back in any order, so they are sorted before
                // comparison; '[' sorts before 's'.
                Assert.True(Engine.RunUntil(() => replies.Count == 4));
                Assert.Equal(new[] { "[1,2]", "[1,2]", "saved", "saved" }, replies.OrderBy(r => r).ToArray());
                Assert.Contains("GET svc.example/api/list?uid=1&cid=7", web.Requests);
                Assert.Contains("GET svc.example/api/list?name=A%26B%3DC%20%E9%9A%A7%E9%81%93", web.Requests);
                Assert.Contains("{\"uid\":1,\"cid\":\"7\"}", web.Bodies);
                Assert.Contains("uid=1&cid=7", web.Bodies);
                Assert.Empty(Errors);
            }
        }

        [Fact]
        public void FailuresReachTheFailureCallbackWithTheBodyOrTheTransportError()
        {
            var failures = new List<string>();
            var successes = new List<string>();
            using (var web = new WebServer())
            {
                // The status 500 reply still carries a body, and that body is expected to reach
                // the failure callback.
                web.Serve("svc.example/api/bad", "server broke", 500);
                var manager = NewManager();
                // A null parameter object adds no query string.
                manager.Get("https://svc.example/api/bad", null, successes.Add, failures.Add);
                manager.Get("https://svc.example/api/missing", null, successes.Add, failures.Add);
                Assert.True(Engine.RunUntil(() => failures.Count == 2));
                // A path that the server does not serve produces "not found", and the 500 reply
                // produces its body text.
                Assert.Equal(new[] { "not found", "server broke" }, failures.OrderBy(f => f).ToArray());

                // Nothing listens there: a transport error.
                Environment.SetEnvironmentVariable("UNITY_WEB_ROOT", "http://127.0.0.1:9");
                // With the web root pointed at a port that has no listener, the failure callback
                // receives the transport error text and no response body.
                manager.Post("https://svc.example/api/bad", new Payload(), successes.Add, failures.Add);
                Assert.True(Engine.RunUntil(() => failures.Count == 3));
                Assert.Equal("Cannot connect to destination host", failures[2]);
            }
            // None of the three failing requests reached the success callback.
            Assert.Empty(successes);
        }

        [Fact]
        public void AtMostMaxRequestingCountRunAndTheRestStartInOrder()
        {
            using (var web = new WebServer())
            {
                web.Serve("svc.example/a", "ok");
                var manager = NewManager();
                // A limit of 2 means the last two of the four requests must wait in the queue.
                manager.MaxRequestingCount = 2;
                var done = new List<string>();
                var requests = Enumerable.Range(0, 4)
                    .Select(i => manager.Get("https://svc.example/a?n=" + i, null, t => done.Add(t + i))).ToArray();

                // After one frame, only the first two requests have a WebRequest.
                Engine.Frame();
                Assert.Equal(new[] { true, true, false, false }, requests.Select(r => r.WebRequest != null).ToArray());

                // This stops as soon as request 2 starts or everything has finished; the check
                // that follows shows that a queued request starts only after some reply has
                // completed.
                Assert.True(Engine.RunUntil(() => requests[2].WebRequest != null || done.Count == 4));
                Assert.NotEmpty(done);
                Assert.True(Engine.RunUntil(() => done.Count == 4));
                // Skip(2) drops the first two recorded requests; the queued pair n=2 and n=3 are
                // sorted because their relative order is not fixed.
                Assert.Equal(new[] { "GET svc.example/a?n=2", "GET svc.example/a?n=3" }, web.Requests.Skip(2).OrderBy(r => r).ToArray());
            }
        }

        [Fact]
        public void StoppedAndClearedRequestsCallNothingAndTheManagerGoesOn()
        {
            using (var web = new WebServer())
            {
                web.Serve("svc.example/a", "ok");
                var manager = NewManager();
                // With a limit of 1, the second Get stays queued.
                manager.MaxRequestingCount = 1;
                var calls = new List<string>();
                var running = manager.Get("https://svc.example/a", null, calls.Add, calls.Add);
                var waiting = manager.Get("https://svc.example/a", null, calls.Add, calls.Add);
                Engine.Frame();
                // Both the running request and the queued one are stopped.
                manager.StopRequest(running);
                manager.StopRequest(waiting);
                manager.Get("https://svc.example/a", null, calls.Add, calls.Add);
                manager.Get("https://svc.example/a", null, calls.Add, calls.Add);
                Engine.Frame();
                // ClearAllRequest drops the two newer requests, one of them running and one
                // queued.
                manager.ClearAllRequest();
                // Thirty frames give any reply time to arrive; none of the callbacks may fire.
                Engine.Frames(30);
                Assert.Empty(calls);

                // The manager still accepts and completes new requests after the stops and the
                // clear.
                manager.Get("https://svc.example/a", null, calls.Add, calls.Add);
                Assert.True(Engine.RunUntil(() => calls.Count == 1));
                Assert.Equal("ok", calls[0]);
            }
        }

        [Fact]
        public void WithoutNetworkTheHandlerRunsAndEveryRequestIsDropped()
        {
            using (var web = new WebServer())
            {
                web.Serve("svc.example/a", "ok");
                var manager = NewManager();
                int noNetwork = 0;
                manager.OnNetworkNotAvailable = () => noNetwork++;
                var calls = new List<string>();
                Application.internetReachability = NetworkReachability.NotReachable;
                // Four requests are made while the network is unreachable, yet across ten frames
                // the handler runs only once.
                for (int i = 0; i < 4; i++) manager.Get("https://svc.example/a", null, calls.Add, calls.Add);
                Engine.Frames(10);
                Assert.Equal(1, noNetwork);

                // After the network is reachable again, the dropped requests are not resent: no
                // callbacks fire and the server records nothing.
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                Engine.Frames(10);
                Assert.Empty(calls);
                Assert.Empty(web.Requests);
                Assert.Empty(Errors);
            }
        }

        static WebCommu NewWebCommu()
        {
            return new GameObject("WebCommu").AddComponent<WebCommu>();
        }

        [Fact]
        public void CommandsAreHandedToEveryListenerAndSentToTheActivity()
        {
            var commu = NewWebCommu();
            var received = new List<string>();
            commu.RegisterCommandListener(APICommand.SetUidAndPid, received.Add);
            commu.ExecuteCommand("4#@7,12");
            // The listener and WebCommu's own handler both got the data.
            Assert.Equal(new[] { "7,12" }, received);
            // WebCommu's own handler splits "7,12" into UID 7 and PID 12 in PlayerPrefs.
            Assert.Equal(7, PlayerPrefs.GetInt("UID"));
            Assert.Equal(12, PlayerPrefs.GetInt("PID"));

            // SendCommand joins the command number and each argument with "#@" and passes the
            // result to AndroidExcuteCommand.
            commu.SendCommand(APICommand.SetUidAndPid, 1, "a");
            // An object argument is serialised to JSON; 102 is ReceiveInitializationMsg.
            commu.SendCommand(APICommand.ReceiveInitializationMsg, new Payload());
            Assert.Contains("Android AndroidExcuteCommand(4#@1#@a)", Output);
            Assert.Contains("Android AndroidExcuteCommand(102#@{\"x\":3,\"name\":\"a\"})", Output);
            Assert.Empty(Errors);
        }

        [Fact]
        public void SecondRegistrationIsRefusedAndMessagesMayCarryNoData()
        {
            var commu = NewWebCommu();
            var received = new List<string>();
            Action<string> listener = received.Add;
            commu.RegisterCommandListener(APICommand.ReceiveInitializationMsg, listener);
            // Registering the same listener a second time for the same command logs one error and
            // adds nothing.
            commu.RegisterCommandListener(APICommand.ReceiveInitializationMsg, listener);
            Assert.Single(Errors);

            // "102" with no separator and "102#@" with empty data both deliver an empty string;
            // the empty input delivers nothing and logs a second error.
            commu.ExecuteCommand("102");
            commu.ExecuteCommand("102#@");
            commu.ExecuteCommand("");
            Assert.Equal(new[] { "", "" }, received);
            Assert.Equal(2, Errors.Count);
        }

        /// <summary>
        /// Builds the objects that Init looks up, plus a FieldOfView preference of 45 that Init
        /// must apply; the assertion checks that the camera does not already have that value.
        /// </summary>
        void LayOutTheBimScene()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            new GameObject("MainController").AddComponent<MainController>();
            new GameObject("Canvas").AddComponent<UIController>();
            PlayerPrefs.SetFloat("FieldOfView", 45);
            Assert.NotEqual(45, camera.fieldOfView);
        }

        [Fact]
        public void InitTellsThePageItIsReadyOrInDebugSendsTheIds()
        {
            LayOutTheBimScene();
            var commu = NewWebCommu();
            // Init calls _ReadyBackFun(ok) on the page, applies the stored field of view and
            // leaves UID at 1.
            commu.Init();
            Assert.Contains("ExternalCall _ReadyBackFun(ok)", Output);
            Assert.Equal(45, Camera.main.fieldOfView);
            Assert.Equal(1, PlayerPrefs.GetInt("UID"));

            // With isDebug set and the static pid at 5, Init sends SetUidAndPid with "1,5" to the
            // Android side.
            commu.isDebug = true;
            WebCommu.pid = 5;
            commu.Init();
            Assert.Contains("Android AndroidExcuteCommand(4#@1,5)", Output);
            Assert.Empty(Errors);
        }
    }
}
