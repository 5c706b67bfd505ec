/*
 * Handles sign-in against the configured service and keeps the outcome in SecurePlayerPrefs. A
 * credential login posts JSON to ServiceLocation plus the token route inside a coroutine. A
 * web-view login instead opens a page and asks it for a token every half second. Both paths end in
 * TokenReceiveCheck, which decodes the token's payload, checks the read right for the configured
 * experience, stores the user name, password and right flags, and raises AuthRequestFinishedEvent.
 * The coroutines return nothing, so callers learn results only from that event. The Token property
 * stays in memory after Logout, and LogoutAzureAsync relies on that.
 */
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Security;
using Lorsavo.MagicLens.Core.UI.WebView;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Authorization
{
    public class AuthenticationService
    {
        /// <summary>
        /// Keys under which SecurePlayerPrefs holds the session. Logout deletes these and the four
        /// right flags, but not the per-user last-login entries.
        /// </summary>
        private const string UsernameKey = "username";
        private const string PasswordKey = "password";
        private const string ReleaseChannelKey = "releaseChannel";
        private const string TokenKey = "token";
        private const string ContentType = "application/json";
        private const string ServerAction = "/authentication/token";

        /// <summary>
        /// Pref keys for the right flags. TokenReceiveCheck writes "1" or "0" under them, and the
        /// Has... properties read them back.
        /// </summary>
        private const string TestReleaseRight = "testReleaseRight";
        private const string ReadOwnSessionRight = "readOwnSessionsRight";
        private const string ReadAllSessionRight = "readAllSessionsRight";
        private const string IsRootRight = "isRoot";

        /// <summary>
        /// Measured against Time.time in SendAuthRequest, so it counts scaled game time, not
        /// wall-clock time.
        /// </summary>
        private const float RequestTimeoutInSeconds = 60;

        private IUnityProvider unityProvider;
        private IMagicLensSetup magicLensSetup;
        /// <summary>
        /// Holds the current credential request so CancelAuthorization can dispose it. Each
        /// SendAuthRequest replaces it.
        /// </summary>
        private WWW loginRequest;

        /// <summary>
        /// Used both to write and to parse the last-login time, so stored times keep only minute
        /// precision and seconds are dropped.
        /// </summary>
        public const string LastLoginTimeFormat = "yyyy-MM-dd HH:mm";

        public AuthenticationService(IUnityProvider unityProvider, IMagicLensSetup magicLensSetup, WebViewBehaviour webViewBehaviour)
        {
            this.unityProvider = unityProvider;
            this.magicLensSetup = magicLensSetup;
            this.webViewBehaviour = webViewBehaviour;

            // The callback is process-wide for ServicePointManager, so it also applies to other
            // requests made through it. Each new instance reassigns it, and it is not installed on
            // iOS.
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
            }
        }

        /// <summary>
        /// Raised from inside the coroutines, so handlers run on Unity's main thread in the frame
        /// the outcome is decided.
        /// </summary>
        public event EventHandler<AuthRequestEventArgs> AuthRequestFinishedEvent;

        public string Token { get; private set; }
        public string Username => SecurePlayerPrefs.GetString(UsernameKey);
        /// <summary>
        /// True only for the exact value "1" written by TokenReceiveCheck; any other stored value
        /// reads as false.
        /// </summary>
        public bool IsRoot => SecurePlayerPrefs.GetString(IsRootRight) == "1";
        public bool HasTestReleaseRight => SecurePlayerPrefs.GetString(TestReleaseRight) == "1";
        public bool HasReadOwnSessionsRight => SecurePlayerPrefs.GetString(ReadOwnSessionRight) == "1";
        public bool HasReadAllSessionsRight => SecurePlayerPrefs.GetString(ReadAllSessionRight) == "1";

        /// <summary>
        /// Parsed on every read. A null, empty or unknown value maps to Release through
        /// GetReleaseChannel.
        /// </summary>
        public ReleaseChannel ReleaseChannel { get { return GetReleaseChannel(SecurePlayerPrefs.GetString(ReleaseChannelKey)); } }

        /// <summary>
        /// Sends the stored password as it is. A credential login stores the SHA-512 hex that
        /// Authorize produced, and hashing it again would send a hash of the hash. Returns at once;
        /// the result arrives through AuthRequestFinishedEvent.
        /// </summary>
        public void RenewToken()
        {
            Credentials credentials = new Credentials
            {
                userId = SecurePlayerPrefs.GetString(UsernameKey),
                password = SecurePlayerPrefs.GetString(PasswordKey),
                deviceId = SystemInfoUtils.DeviceUniqueIdentifier
            };

            unityProvider.StartCoroutine(SendAuthRequest(credentials));
        }

        public void Authorize(Credentials credentials)
        {
            log.InfoFormat("Authorize user: {0} device-id: {1}", credentials.userId, credentials.deviceId);
            // Credentials is a struct, so this replaces the password only in this copy and the
            // caller's value keeps the plain text. The hash, not the plain password, is sent and
            // later stored.
            credentials.password = CreatePasswordHash(credentials.password);
            unityProvider.StartCoroutine(SendAuthRequest(credentials));
        }

        public void AuthorizeAzure()
        {
            log.Info("Authorize user for Azure");
            unityProvider.StartCoroutine(AuthorizeAzureAsync());
        }

        public void LogoutAzure()
        {
            log.Info("Logout user for Azure");
            unityProvider.StartCoroutine(LogoutAzureAsync());
        }

        /// <summary>
        /// Requires both keys. A web-view login writes no password key, so on its own it does not
        /// make this true.
        /// </summary>
        public bool IsLoggedIn()
        {
            return SecurePlayerPrefs.HasKey(UsernameKey) && SecurePlayerPrefs.HasKey(PasswordKey);
        }

        /// <summary>
        /// Clears the web view cache, then the stored session and right keys, then saves. Token and
        /// the last-login entries are left untouched.
        /// </summary>
        public void Logout()
        {
            webViewBehaviour.WebView.CleanCache();

            SecurePlayerPrefs.DeleteKey(UsernameKey);
            SecurePlayerPrefs.DeleteKey(PasswordKey);
            SecurePlayerPrefs.DeleteKey(ReleaseChannelKey);
            SecurePlayerPrefs.DeleteKey(IsRootRight);
            SecurePlayerPrefs.DeleteKey(TestReleaseRight);
            SecurePlayerPrefs.DeleteKey(ReadOwnSessionRight);
            SecurePlayerPrefs.DeleteKey(ReadAllSessionRight);

            SecurePlayerPrefs.Save();
        }

        public void SetReleaseChannel(string releaseChannel)
        {
            SecurePlayerPrefs.SetString(ReleaseChannelKey, releaseChannel);
        }

        /// <summary>
        /// Reports ServerError before disposing the request. A request must have been started
        /// first, because loginRequest is otherwise null.
        /// </summary>
        public void CancelAuthorization()
        {
            OnAuthRequestFinished(AuthRequestStatus.ServerError, null);
            loginRequest.Dispose();
        }

        public bool HasReleaseChannel()
        {
            return SecurePlayerPrefs.HasKey(ReleaseChannelKey);
        }

        /// <summary>
        /// Comparison is case-sensitive. Null, empty or unknown captions, such as "test", fall
        /// through to Release.
        /// </summary>
        private ReleaseChannel GetReleaseChannel(string releaseChannel)
        {
            switch (releaseChannel)
            {
                case "Test":
                    return ReleaseChannel.Test;
                case "Internal":
                    return ReleaseChannel.Internal;
                case "Release":
                default:
                    return ReleaseChannel.Release;
            }
        }

        /// <summary>
        /// Accepts a server certificate only when no SSL policy errors were reported. Any name
        /// mismatch or chain error makes the request fail.
        /// </summary>
        private static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                log.Info("Valid certificate");
                return true;
            }

            log.ErrorFormat("Invalid certificate: {0}", sslPolicyErrors);
            return false;
        }

        /// <summary>
        /// Posts the credentials as UTF-8 JSON and polls isDone once per frame. With no error, the
        /// token is checked and stored. An error with response code 1 means wrong user or password.
        /// Any other error, including a body that cannot be parsed (code -1), is a server error.
        /// </summary>
        private IEnumerator SendAuthRequest(Credentials credentials)
        {
            string json = JsonUtility.ToJson(credentials);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", ContentType);

            string serverPath = GetServerPath();
            log.Info("Authentication url = " + serverPath);

            loginRequest = new WWW(serverPath, Encoding.UTF8.GetBytes(json), headers);

            float startTime = Time.time;
            while (!loginRequest.isDone)
            {
                // Example: a request started at Time.time 10 is abandoned on the first frame after
                // 70. The ServerError event is raised before the request is disposed.
                if ((Time.time - startTime) > RequestTimeoutInSeconds)
                {
                    log.ErrorFormat("Request time-out: {0} s", RequestTimeoutInSeconds);
                    OnAuthRequestFinished(AuthRequestStatus.ServerError, null);
                    loginRequest.Dispose();
                    yield break;
                }
                yield return null;
            }

            if (loginRequest.error != null)
            {
                // Logged only; classification of the error happens below.
                Debug.LogWarning("Request-error: " + loginRequest.error);
            }

            // Parsed even when the request failed, because the error body carries the code that
            // separates bad credentials from other failures.
            AuthResponse authResponse = GetAuthResponse(loginRequest.text);
            
            if (string.IsNullOrEmpty(loginRequest.error))
            {
                Token = authResponse.token;

                // For a null token or one shorter than 10 characters, the check returns false
                // without raising the event. On a missing right, the check raises MissingRight
                // itself.
                if (!TokenReceiveCheck(credentials.userId, credentials.password))
                {
                    yield break;
                }
            }
            else if(authResponse.code == 1)
            {
                log.Error(authResponse.msg);
                OnAuthRequestFinished(AuthRequestStatus.InvalidUserOrPassword, null);
            }
            else
            {
                log.Error(loginRequest.error);
                OnAuthRequestFinished(AuthRequestStatus.ServerError, null);
            }
        }

        /// <summary>
        /// Fetches the login URL first as a reachability check. Only if that succeeds does it open
        /// the web view at the same URL; the token is then collected by polling.
        /// </summary>
        private IEnumerator AuthorizeAzureAsync()
        {
            string loginUrl = PathUtils.CombinePathForward(magicLensSetup.ProjectSettings.ServiceLocation, magicLensSetup.ProjectSettings.LoginAction);

            WWW wwwLogin = new WWW(loginUrl);
            yield return wwwLogin;
            if (!string.IsNullOrEmpty(wwwLogin.error))
            {
                OnAuthRequestFinished(AuthRequestStatus.ServerError, null);
                yield break;
            }

            OpenWebView(loginUrl);
        }

        /// <summary>
        /// Checks reachability first, so a device that cannot reach the service keeps its session.
        /// Local logout happens before the server call, and because Logout leaves Token set, the
        /// check below still sees the last token. Without a token, the login page is reopened
        /// directly. With one, the server is asked for a redirect URL, and nothing opens if it
        /// returns none.
        /// </summary>
        private IEnumerator LogoutAzureAsync()
        {
            string loginUrl = PathUtils.CombinePathForward(magicLensSetup.ProjectSettings.ServiceLocation, magicLensSetup.ProjectSettings.LoginAction);

            WWW wwwLogin = new WWW(loginUrl);
            yield return wwwLogin;
            if (!string.IsNullOrEmpty(wwwLogin.error))
            {
                OnAuthRequestFinished(AuthRequestStatus.ServerError, null);
                yield break;
            }

            webViewBehaviour.WebView.CleanCache();
            Logout();

            if (string.IsNullOrEmpty(Token))
            {
                OpenWebView(loginUrl);
                yield break;
            }

            string logoutUrl = magicLensSetup.ProjectSettings.ServiceLocation + "/authentication/logout";
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", ContentType);
            headers.Add(TokenKey, Token);

            // The doubled braces are format escapes that produce the literal braces of the JSON
            // object.
            string json = string.Format("{{\"redirectAction\": \"{0}\"}}", magicLensSetup.ProjectSettings.LoginAction);

            WWW logoutRequest = new WWW(logoutUrl, Encoding.UTF8.GetBytes(json), headers);
            yield return logoutRequest;

            // RedirectUrl is filled from the redirectUrl key of the response. An empty or missing
            // value ends the flow with no web view.
            LogoutData logoutRedirectData = JsonUtility.FromJson<LogoutData>(logoutRequest.text);
            if (string.IsNullOrEmpty(logoutRedirectData.RedirectUrl))
            {
                yield break;
            }

            OpenWebView(logoutRedirectData.RedirectUrl);
        }

        /// <summary>
        /// Shared by the credential and web-view paths. The web-view path passes null for both
        /// arguments, which makes a missing right close the web view and makes the user name come
        /// from the payload. The right flags are rewritten on every success, so rights removed on
        /// the server are cleared locally too.
        /// </summary>
        private bool TokenReceiveCheck(string user, string password)
        {
            if (Token == null || Token.Length < 10)
            {
                return false;
            }

            string tokenData = DecodePayload(Token);

            TokenPayload tokenPayload = JsonUtility.FromJson<TokenPayload>(tokenData);

            if (!HasRight("readExperience", tokenPayload))
            {
                log.ErrorFormat("User {0} is not allowed to access experience: {1}", user, magicLensSetup.ProjectSettings.ExperienceId);
                if (user == null)
                {
                    CloseWebView(true);
                }
                OnAuthRequestFinished(AuthRequestStatus.MissingRight, null);
                return false;
            }

            // set / reset user data
            bool isRoot = HasRootRight(tokenPayload);
            bool hasTestRight = HasRight("readTestRelease", tokenPayload);
            bool hasReadOwnSessionsRight = HasRight("readOwnSessions", tokenPayload);
            bool hasReadAllSessionsRight = HasRight("readAllSessions", tokenPayload);
            // If both the argument and the payload's UserId are null, nothing is stored under the
            // user name key and no last-login time is written.
            user = user ?? tokenPayload.UserId;

            if (user != null)
            {
                SecurePlayerPrefs.SetString(UsernameKey, user);
            }
            // Null on the web-view path, so any password stored by an earlier credential login
            // stays in place.
            if (password != null)
            {
                SecurePlayerPrefs.SetString(PasswordKey, password);
            }
            SecurePlayerPrefs.SetString(IsRootRight, isRoot ? "1" : "0");
            SecurePlayerPrefs.SetString(TestReleaseRight, hasTestRight ? "1" : "0");
            SecurePlayerPrefs.SetString(ReadOwnSessionRight, hasReadOwnSessionsRight ? "1" : "0");
            SecurePlayerPrefs.SetString(ReadAllSessionRight, hasReadAllSessionsRight ? "1" : "0");
            if (user != null)
            {
                SetLastLoginTimeForUser(user);
            }

            // Users without the test right are pinned to Release here. LoginBehaviour may
            // overwrite the channel afterwards with the caption the user selected.
            if (!hasTestRight)
            {
                SecurePlayerPrefs.SetString(ReleaseChannelKey, "Release");
            }

            SecurePlayerPrefs.Save();

            // Raised after Save, so handlers read the new flags from SecurePlayerPrefs.
            OnAuthRequestFinished(AuthRequestStatus.LoginSuccessful, Token);
            return true;
        }

        private void SetLastLoginTimeForUser(string user)
        {
            String currentTimeString = System.DateTime.Now.ToString(LastLoginTimeFormat);

            SecurePlayerPrefs.SetString("lastLoginTime/" + user, currentTimeString);
        }

        /// <summary>
        /// Returns the stored local time at minute precision. It returns DateTime.MinValue when
        /// nothing is stored or the text does not match the format, and MinValue sorts before any
        /// real login.
        /// </summary>
        public DateTime GetLastLoginTimeForUser(string user)
        {
            String lastLoginTimeString = SecurePlayerPrefs.GetString("lastLoginTime/" + user);

            if(lastLoginTimeString != null)
            {
                DateTime result = System.DateTime.Now;

                // A null provider means the current culture. On failure, TryParseExact overwrites
                // the initial value of result.
                if (System.DateTime.TryParseExact(lastLoginTimeString, LastLoginTimeFormat, null, System.Globalization.DateTimeStyles.AssumeLocal, out result))
                {
                    return result;
                }
                else
                {
                    Debug.LogWarning("could not parse lastloginTime:" + lastLoginTimeString);
                }
            }

            // return the worst date possible
            return System.DateTime.MinValue;
        }

        /// <summary>
        /// Takes the second dot-separated segment of the token and restores its Base64 padding.
        /// Example: a 22-character segment gives (4 - 22 % 4) % 4 = 2, so two '=' are appended,
        /// while a 24-character one gives (4 - 0) % 4 = 0. A token without a dot throws
        /// IndexOutOfRangeException and invalid Base64 throws FormatException; the web-view handler
        /// catches both.
        /// </summary>
        private string DecodePayload(string token)
        {
            string rawData = token.Split('.')[1];
            int missingChars = (4 - rawData.Length % 4) % 4;
            rawData = rawData.PadRight(rawData.Length + missingChars, '=');
            byte[] payloadBytes = Convert.FromBase64String(rawData);

            return Encoding.UTF8.GetString(payloadBytes);
        }

        private bool HasRootRight(TokenPayload tokenPayload)
        {
            return tokenPayload.UserRights.IsRoot;
        }

        /// <summary>
        /// Checks the right for the customer and experience configured in ProjectSettings. The
        /// payload's own CustomerId is not used here.
        /// </summary>
        private bool HasRight(string right, TokenPayload tokenPayload)
        {
            int customerId = magicLensSetup.ProjectSettings.CustomerId;
            int experienceId = magicLensSetup.ProjectSettings.ExperienceId;

            return tokenPayload.UserRights.HasRight(right, customerId, experienceId);
        }

        private AuthResponse GetAuthResponse(string response)
        {
            AuthResponse responseObject;

            try
            {
                responseObject = JsonUtility.FromJson<AuthResponse>(response);
            }
            catch (Exception e)
            {
                // A body JsonUtility cannot parse yields code -1, which SendAuthRequest treats as
                // a server error rather than bad credentials.
                responseObject = new AuthResponse();
                responseObject.code = -1;
                log.Error("Error parsing JSON response: " + e.Message);
            }

            return responseObject;
        }

        /// <summary>
        /// Returns the SHA-512 digest of the UTF-8 bytes as 128 lowercase hex characters, two per
        /// byte via "x2".
        /// </summary>
        private string CreatePasswordHash(string plainPassword)
        {
            byte[] hashData = SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes(plainPassword));
            StringBuilder hashString = new StringBuilder();
            foreach (byte hashByte in hashData)
            {
                hashString.Append(hashByte.ToString("x2"));
            }

            return hashString.ToString();
        }

        /// <summary>
        /// Handlers are invoked synchronously. In the calls shown, a token is passed only with
        /// LoginSuccessful.
        /// </summary>
        private void OnAuthRequestFinished(AuthRequestStatus status, string token)
        {
            if (AuthRequestFinishedEvent != null)
            {
                AuthRequestEventArgs e = new AuthRequestEventArgs();
                e.Status = status;
                e.Token = token;
                AuthRequestFinishedEvent(this, e);
            }
        }

        /// <summary>
        /// Runs until CloseWebView stops it, asking the page for getToken() every 0.5 s. Each
        /// result arrives through HandleAuthorizeAzureFinished.
        /// </summary>
        private IEnumerator AzurePollTokenAsync()
        {
            while (true)
            {
                webViewBehaviour.EvaluatingJavaScript("getToken()");
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Each poll result is treated as a candidate token. Until one passes TokenReceiveCheck,
        /// failures are logged and polling continues, and exceptions from decoding a string that is
        /// not a token are caught so the loop survives. On a missing right, TokenReceiveCheck
        /// closes the view, so polling stops then too.
        /// </summary>
        private void HandleAuthorizeAzureFinished(object sender, EvalJavaScriptEventArgs e)
        {
            log.Debug("Got message from azure webview: " + e.result);

            try
            {
                Token = e.result;

                if (TokenReceiveCheck(null, null))
                {
                    CloseWebView(false);
                }
                else
                {
                    log.Warn("decode still not working..");
                }
            }
            catch (Exception ex)
            {
                log.Error("error on decode:", ex);
            }
        }

        /// <summary>
        /// A user closing the page counts as failure: polling stops, the cache is cleared, the
        /// handlers are removed and ServerError is raised.
        /// </summary>
        private void HandleWebViewClosed(object sender, EventArgs args)
        {
            CloseWebView(true);
            OnAuthRequestFinished(AuthRequestStatus.ServerError, null);
        }

        /// <summary>
        /// The coroutine field holds only the latest poll, so each OpenWebView must be matched by
        /// one CloseWebView.
        /// </summary>
        private void OpenWebView(string url)
        {
            azurePollTokenCoroutine = unityProvider.StartCoroutine(AzurePollTokenAsync());

            webViewBehaviour.WebView.ClosedEventHandler += HandleWebViewClosed;
            webViewBehaviour.EvalJavaScriptFinishedEvent += HandleAuthorizeAzureFinished;
            webViewBehaviour.LoadWebView(url);
        }

        /// <summary>
        /// Stops polling and detaches both handlers before closing, so no late JavaScript result
        /// can re-enter TokenReceiveCheck. cleanCache is true on failure paths and false after a
        /// successful login.
        /// </summary>
        private void CloseWebView(bool cleanCache)
        {
            unityProvider.StopCoroutine(azurePollTokenCoroutine);

            webViewBehaviour.WebView.ClosedEventHandler -= HandleWebViewClosed;
            webViewBehaviour.EvalJavaScriptFinishedEvent -= HandleAuthorizeAzureFinished;

            if(cleanCache)
            {
                webViewBehaviour.WebView.CleanCache();
            }
            webViewBehaviour.CloseWebView();
        }

        private string GetServerPath()
        {
            // Unlike CombinePathForward in the web-view paths, this joins by plain concatenation,
            // so a trailing slash in ServiceLocation yields a double slash.
            return magicLensSetup.ProjectSettings.ServiceLocation + ServerAction;
        }

        private static readonly Lorsavo.MagicLens.Core.Logger.ILogger log = LoggerFactory.GetLoggerForClass();
        private WebViewBehaviour webViewBehaviour;
        private Coroutine azurePollTokenCoroutine;

        /// <summary>
        /// Field names match the response's JSON keys for JsonUtility. code stays 0 when the key is
        /// absent.
        /// </summary>
        private struct AuthResponse
        {
            public string token;
            public int code;
            public string msg;
        }
    }

    /// <summary>
    /// Token is set only when Status is LoginSuccessful.
    /// </summary>
    public class AuthRequestEventArgs : EventArgs
    {
        public AuthRequestStatus Status { get; set; }
        public string Token { get; set; }
    }
}
