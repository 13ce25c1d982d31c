// The host's scene list: the scenes of the build, in build order, each built in code by a file in Scenes/.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Host
{
    public static class SceneList
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>
        {
            ["yuzhoudazhan"] = Scenes.Yuzhoudazhan.Build,
            ["dormeto"] = Scenes.Dormeto.Build,
        };
        public static IEnumerable<string> Names => scenes.Keys;
        public static bool Build(string name)
        {
            if (!scenes.TryGetValue(name, out var build)) return false;
            build();
            Kit.FillAll();
            return true;
        }
    }
}
