/*
 * Drives login flows from the host's start-up against a Backend, which answers the authentication
 * and deployment requests and records each request in Log. Each test starts a HostSession through
 * backend.Start with scene options, then types host commands such as tap, type, pick and
 * webresult. It checks the screen dump returned by Backend.WaitFor for the text it waited on. In
 * the backend shown here, alice has the password secret and the Release channel only, carol lacks
 * the right to open the experience, and bob also has the Test channel.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Security;
using Lorsavo.MagicLens.MLC.Authorization;
using MagicLens.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MagicLens.Tests
{
    // Login, re-login and logout as a user runs them from the host's start with the login options, against the
    // backend replacement.
    public class LoginTests
    {
        /// <summary>
        /// All login-form commands address their controls under this path.
        /// </summary>
        private const string Form = "Login/LoginScreen/LoginForm";

        [Fact]
        public void PasswordLoginSaysWhyItFailsThenChecksForUpdates()
        {
            using (Backend backend = new Backend())
            using (HostSession host = backend.Start(new MagicLensScene.Options()))
            {
                // With both fields empty, Login shows a validation error on the screen.
                host.Type("tap " + Form + "/Login");
                Assert.Contains("Error \"Please enter your user name and password.\"", host.Type("screen"));
                LogIn(host, "alice", "wrong", "Release");
                Assert.Contains("Error \"The user name or password is wrong.\"", Backend.WaitFor(host, "is wrong."));
                LogIn(host, "carol", "secret", "Release");
                Assert.Contains("Error \"You are not allowed to open this experience.\"", Backend.WaitFor(host, "this experience."));
                // alice's credentials are valid, but the Test channel is not among her rights.
                LogIn(host, "alice", "secret", "Test");
                Assert.Contains("Error \"You are not allowed to use the chosen release channel.\"", Backend.WaitFor(host, "release channel."));

                LogIn(host, "alice", "secret", "Release");

                Assert.Contains("UpdateScreen/Header \"Content update\"", Backend.WaitFor(host, "Content update"));
                // A successful Release login asks for the active release and then offers the
                // content update.
                Assert.Contains("POST /deployment/getActiveRelease 200", backend.Log);
            }
        }

        [Fact]
        public void AutoLoginFormSubmitsTheSceneCredentialsAndItsToggleShowsTheFields()
        {
            using (Backend backend = new Backend())
            using (HostSession host = backend.Start(Backend.AutoLogin("alice", "wrong")))
            {
                // With auto-login on, the form shows the toggle switched on and hides the user
                // name and password fields.
                string screen = Backend.WaitFor(host, "LoginForm/Login [button]");
                Assert.Contains("LoginForm/AutoLoginGroup/AutoLogin [toggle on]", screen);
                Assert.DoesNotContain("Username", screen);

                host.Type("tap " + Form + "/Login");
                Assert.Contains("Error \"The user name or password is wrong.\"", Backend.WaitFor(host, "is wrong."));
                host.Type("tap " + Form + "/AutoLoginGroup/AutoLogin");
                Assert.Contains("LoginForm/LoginGroup/Input/Username [input: \"\"]", host.Type("screen"));
                // Splitting on the log line and subtracting one counts its occurrences: one
                // request from the automatic submit at start and one from the tap.
                Assert.Equal(2, backend.Log.Split("POST /authentication/token 401").Length - 1);
            }
        }

        [Fact]
        public void AServerThatCannotBeReachedAtStartLoadsTheApp()
        {
            using (Backend backend = new Backend())
            {
                // Disposing the server before the host starts leaves the backend unreachable, and
                // auto-login still goes on to the Workshop label.
                backend.Server.Dispose();
                using (HostSession host = backend.Start(Backend.AutoLogin("alice")))
                {
                    Assert.Contains("Label \"Workshop\"", Backend.WaitFor(host, "Label \"Workshop\""));
                }
            }
        }

        [Fact]
        public void OfflineAtAFirstStartWithNoServerGoesOnWithTheShippedContent()
        {
            using (Backend backend = new Backend())
            {
                backend.Server.Dispose();
                using (HostSession host = backend.Start(new MagicLensScene.Options()))
                {
                    host.Type("type " + Form + "/LoginGroup/Input/Username alice");
                    host.Type("type " + Form + "/LoginGroup/Input/Password secret");
                    host.Type("tap " + Form + "/Login");
                    // Choosing Offline in the connection overlay still leads to the channel
                    // screen, which must be confirmed before the shipped content loads.
                    host.Type("tap Login/ConnectionOverlay/Offline");
                    Backend.WaitFor(host, "ChannelScreen/Select");
                    host.Type("tap DeploymentService/ChannelScreen/Select");

                    Assert.Contains("Label \"Workshop\"", Backend.WaitFor(host, "Label \"Workshop\""));
                }
            }
        }

        [Fact]
        public void OfflineInTheStartUpOverlayContinuesWithoutTheLateLogin()
        {
            using (Backend backend = new Backend())
            using (HostSession host = backend.Start(Backend.AutoLogin("alice")))
            {
                Backend.WaitFor(host, "Content update");
                host.Type("tap DeploymentService/UpdateScreen/Later");
                Backend.WaitFor(host, "MainMenuCanvas");
                // The delay keeps the server slow enough for the connection overlay to appear when
                // the host restarts with the login service.
                backend.Server.Delay = 1500;
                Backend.Restart(host, new MagicLensScene.Options { UseLoginService = true });
                Assert.Contains("ConnectionOverlay/Offline [button]", host.Type("screen"));
                host.Type("tap Login/ConnectionOverlay/Offline");

                string screen = Backend.WaitFor(host, "Label \"Workshop\"");
                Assert.Contains("Label \"Workshop\"", screen);
                Assert.DoesNotContain("Content update", screen);
                // The log keeps a getActiveRelease request answered with 401.
                Assert.Contains("POST /deployment/getActiveRelease 401", backend.Log);
            }
        }

        [Fact]
        public void ChannelScreenOffersTheChannelsOfTheUsersRights()
        {
            using (Backend backend = new Backend())
            using (HostSession host = backend.Start(Backend.AutoLogin("bob")))
            {
                // bob's rights list both channels, with Release preselected; choosing Test asks
                // for the active test release.
                Assert.Contains("Choice DeploymentService/ChannelScreen/Channels \"Release\" (items: Release, Test)", Backend.WaitFor(host, "ChannelScreen/Select"));
                host.Type("pick DeploymentService/ChannelScreen/Channels Test");
                host.Type("tap DeploymentService/ChannelScreen/Select");

                Assert.Contains("Content update", Backend.WaitFor(host, "Content update"));
                Assert.Contains("POST /deployment/getActiveTestRelease 200", backend.Log);
            }
        }

        [Fact]
        public void SwitchUserFromTheMenuLogsTheNewUserInAndOffersARestart()
        {
            using (Backend backend = new Backend())
            using (HostSession host = backend.Start(Backend.AutoLogin("alice")))
            {
                Backend.WaitFor(host, "Content update");
                host.Type("tap DeploymentService/UpdateScreen/Later");
                Backend.WaitFor(host, "MainMenuCanvas");
                Backend.TapSwitchUser(host);
                // The switch-user form names the user currently logged in.
                Assert.Contains("SwitchUserForm/User \"alice\"", host.Type("screen"));
                host.Type("tap Login/LoginScreen/SwitchUserForm/SwitchUser");
                // Turning auto-login off brings back the user name and password fields for the new
                // login.
                host.Type("tap " + Form + "/AutoLoginGroup/AutoLogin");
                LogIn(host, "bob", "secret", "Test");
                Backend.WaitFor(host, "AppRestartForm/Later");
                // Choosing Later on the restart form keeps the app running, now with bob and the
                // Test channel.
                host.Type("tap Login/LoginScreen/AppRestartForm/Later");

                Assert.DoesNotContain("LoginScreen", host.Type("screen"));
                AuthenticationService auth = IoCContainer.Instance.Resolve<AuthenticationService>();
                Assert.Equal("bob", auth.Username);
                Assert.Equal(ReleaseChannel.Test, auth.ReleaseChannel);
            }
        }

        [Fact]
        public void AzureLoginTakesThePageTokenAndLogoutAsksForANewLoginAndARestart()
        {
            using (Backend backend = new Backend())
            using (HostSession host = backend.Start(new MagicLensScene.Options { UseAzureLogin = true }))
            {
                Assert.Contains("WebView " + backend.Server.BaseUrl + "/authentication/login", Backend.WaitFor(host, "WebView"));
                // An empty web result is typed first; the flow still waits and goes on with the
                // token typed next.
                host.Type("webresult ");
                host.Type("webresult " + backend.Token("alice"));
                Backend.WaitFor(host, "Content update");
                host.Type("tap DeploymentService/UpdateScreen/Later");
                Assert.DoesNotContain("WebView", Backend.WaitFor(host, "MainMenuCanvas"));
                // After login, alice's files are in her folder under the data path.
                Assert.True(System.IO.File.Exists(System.IO.Path.Combine(host.Data, "home", "alice", "Reports", "q1.csv")));
                Assert.Equal("1", SecurePlayerPrefs.GetString("readOwnSessionsRight"));

                Backend.TapSwitchUser(host);
                Backend.WaitFor(host, "WebView");
                // Switching user removes the stored session right before the next web login.
                Assert.False(SecurePlayerPrefs.HasKey("readOwnSessionsRight"));
                host.Type("webresult " + backend.Token("carol"));

                string screen = Backend.WaitFor(host, "AppRestartForm/Exit");
                Assert.DoesNotContain("WebView", screen);
                host.Type("tap Login/LoginScreen/AppRestartForm/Exit");
                // Exit asks the engine to quit, and the logout request is in the log.
                Assert.True(EngineHost.QuitRequested);
                Assert.Contains("POST /authentication/logout 200", backend.Log);
            }
        }

        [Fact]
        public void LoginLayoutFollowsTheScreenOrientation()
        {
            using (HostSession host = new HostSession(new MagicLensScene.Options { UseLoginService = true }))
            {
                // The grid starts horizontally in landscape and vertically after a resize to
                // portrait, then switches back.
                GridLayoutGroup layout = Object.FindObjectOfType<LoginOrientationSwitch>().GetComponent<GridLayoutGroup>();
                Assert.Equal(GridLayoutGroup.Axis.Horizontal, layout.startAxis);
                host.Type("resize 1536x2048");
                Assert.Equal(GridLayoutGroup.Axis.Vertical, layout.startAxis);
                host.Type("resize 2048x1536");
                Assert.Equal(GridLayoutGroup.Axis.Horizontal, layout.startAxis);
            }
        }

        /// <summary>
        /// Fills in user name and password, picks the channel and taps Login; it does not wait for
        /// a reply, so callers follow it with Backend.WaitFor.
        /// </summary>
        private static void LogIn(HostSession host, string user, string password, string channel)
        {
            host.Type("type " + Form + "/LoginGroup/Input/Username " + user);
            host.Type("type " + Form + "/LoginGroup/Input/Password " + password);
            host.Type("pick " + Form + "/LoginGroup/UpdateChannel " + channel);
            host.Type("tap " + Form + "/Login");
        }
    }
}
