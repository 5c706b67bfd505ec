using System;
using System.Collections.Generic;

namespace Lorsavo.MagicLens.Experience.Scene
{
    /// <summary>
    /// Brings the modules of a scene together: a module makes itself known (AddModule), and a checker added for
    /// a type is called for each module of that type, those already known and those that come later.
    /// </summary>
    public class MatchMaker
    {
        private readonly List<object> modules = new List<object>();
        private readonly List<Action<object>> checkers = new List<Action<object>>();

        public void AddModule(object module)
        {
            modules.Add(module);
            foreach (Action<object> checker in checkers.ToArray())
            {
                checker(module);
            }
        }

        public void AddModuleChecker<T>(EventHandler<MatchMakerArgs> handler)
        {
            Action<object> checker = module =>
            {
                if (module is T)
                {
                    handler(this, new MatchMakerArgs(module));
                }
            };
            checkers.Add(checker);
            foreach (object module in modules.ToArray())
            {
                checker(module);
            }
        }
    }
}
