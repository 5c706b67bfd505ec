/*
 * Factory that builds one controller for each kind of entity or screen. Each method takes the
 * object the controller is created for and returns the matching controller type. It covers the app
 * itself, the main menu scene, tree and grid menu renderers, AR and VR scenes, views, models, view
 * points, the file browser, slideshows, the language selector popup, meeting notes and the
 * settings screen. The view point method returns the IViewPointController interface, so any
 * implementation of it can be supplied.
 */
using Lorsavo.MagicLens.MLC.Browser;
using Lorsavo.MagicLens.MLC.Graphs.Renderers;
using Lorsavo.MagicLens.MLC.Localization;
using Lorsavo.MagicLens.MLC.Session;
using Lorsavo.MagicLens.MLC.Settings;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public interface IControllerFactory
    {
        MagicLensAppController CreateMagicLensAppController(MagicLensApp magicLensApp);

        MainMenuSceneController CreateMainMenuSceneController(MainMenuScene mainMenuScene);

        TreeRendererController CreateTreeRendererController(TreeRenderer treeRenderer);

        GridMenuRendererController CreateGridMenuRendererController(GridMenuRenderer gridMenuRenderer);

        ARSceneController CreateARSceneController(ARScene scene);

        VRSceneController CreateVRSceneController(VRScene scene);

        ViewController CreateViewController(View view);

        ModelController CreateModelController(Model model);

        IViewPointController CreateViewPointController(IViewPoint viewPoint);

        FileBrowserController CreateFileBrowserController(FileBrowser fileBrowser);

        SlideshowController CreateSlideshowController(Slideshow slideshow);

        LanguageSelectorPopupController CreateLanguageSelectorController(LanguageSelectorPopup languageSelectorPopup);

        MeetingNotesController CreateMeetingNotesController(MeetingNotes meetingNotes);

        SettingsScreenController CreateSettingsScreenController(SettingsScreen settingsScreen);
    }
}
