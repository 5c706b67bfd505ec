using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.MLC.Authorization;
using System;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// MagicLensSetupBehaviour reads the same-named login settings in a fixed order.
    /// UseLoginService gates every login step: when it is false, loading starts directly. Otherwise
    /// an existing login is renewed first, then UseAzureLogin is checked, then AutoLoginEnabled
    /// with AutoLoginCredentials. The manual login screen is the last resort. AutoLoginCredentials
    /// only matter once the earlier options do not apply.
    /// </summary>
    public interface IMagicLensSetup
    {
        #region Properties

        /// <summary>
        /// Gets if the login service is used.
        /// </summary>
        bool UseLoginService { get; }

        /// <summary>
        /// Gets if the azure login should be used.
        /// </summary>
        bool UseAzureLogin { get; }

        /// <summary>
        /// Gets if the auto login is enabled.
        /// </summary>
        bool AutoLoginEnabled { get; }

        /// <summary>
        /// Gets the automatic login credentials.
        /// </summary>
        Credentials AutoLoginCredentials { get; }

        /// <summary>
        /// Gets if the device is initialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Gets if the screen orientation must be landscape.
        /// </summary>
        bool LandscapeOnlyOrientation { get; }

        /// <summary>
        /// Gets the magicLens app.
        /// </summary>
        MagicLensApp MagicLensApp { get; }

        /// <summary>
        /// Gets the target lost behaviour.
        /// </summary>
        ITargetLostBehaviour TargetLostBehaviour { get; }

        /// <summary>
        /// Gets the login screen.
        /// </summary>
        LoginBehaviour LoginScreen { get; }

        /// <summary>
        /// Gets the <see cref="ProjectSettings"/> object.
        /// </summary>
        ProjectSettings ProjectSettings { get; }

        #endregion

        #region Events

        /// <summary>
        /// An EventHandler that will be notified if the initialization is done.
        /// </summary>
        event EventHandler InitializedEvent;

        /// <summary>
        /// An EventHandler that will be notified if the loaded <see cref="UserInterface"/> is loaded.
        /// </summary>
        event EventHandler MagicLensAppLoadedEvent;

        #endregion

        /// <summary>
        /// Load a certain <see cref="Experience"/> by config.
        /// </summary>
        /// <param name="configResourceId">The experience config id.</param>
        void LoadMagicLensApp(string configResourceId);

        /// <summary>
        /// Sets up device orientation.
        /// </summary>
        void SetupDeviceOrientations();

        /// <summary>
        /// Refresh user authentication.
        /// </summary>
        void RefreshUserAuthentication();
    }
}
