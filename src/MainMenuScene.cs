/*
 * Holds the start menu's state: the scenes added through AddScene, the main graph with its
 * renderer, and the controller that draws the menu. Initialize hands this object to Controller, so
 * Controller has to be set before Initialize or Show is called. Show then displays either the main
 * graph in its renderer or the scene menu through Controller.
 */
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.Graphs;
using Lorsavo.MagicLens.MLC.Graphs.Renderers;

/// <summary>
/// The app's start menu: the configured scenes as buttons, or the main graph in its renderer when the config names one.
/// </summary>
public class MainMenuScene
{
    private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

    private readonly List<Scene> scenes = new List<Scene>();

    public ViewMenu UserMenu { get; set; }

    public Graph MainGraph { get; set; }

    public GraphRenderer GraphRenderer { get; set; }

    public MainMenuSceneController Controller { get; set; }

    public int SceneCount
    {
        get { return scenes.Count; }
    }

    /// <summary>
    /// Scenes keep the order they were added in, and adding the same scene twice lists it twice;
    /// SceneCount counts every entry.
    /// </summary>
    public void AddScene(Scene scene)
    {
        scenes.Add(scene);
    }

    /// <summary>
    /// Returns the live list rather than a copy, so scenes added later also show up in an
    /// enumeration that is held on to.
    /// </summary>
    public IEnumerable<Scene> GetScenes()
    {
        return scenes;
    }

    public void Initialize()
    {
        Controller.Initialize(this);
    }

    public void Show()
    {
        // Both parts are needed for the graph. If MainGraph is set but GraphRenderer is null, or
        // the other way round, the scene menu is shown instead and the graph is ignored.
        if (MainGraph != null && GraphRenderer != null)
        {
            Log.Info("Show main graph " + MainGraph.Id + " in renderer " + GraphRenderer.Id);
            GraphRenderer.Show(MainGraph);
        }
        else
        {
            Log.Info("Show main menu with " + SceneCount + " scenes");
            Controller.Show();
        }
    }
}
