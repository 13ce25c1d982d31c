// Scene "Ys" (YsBackgroundSystem): pick beginner, intermediate or advanced; the level's image pairs alternate every 500 ms,
// six flips a pair, pair after pair. Beside it qiehuanbeijing: an easy/medium/hard background kept in PlayerPrefs "LastSelection".
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Ys
    {
        public const string Name = "Ys";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var bs = Kit.Add<YsBackgroundSystem>("BackgroundSystem", canvas);
            bs.selectionPanel = Kit.Panel("SelectionPanel", canvas);
            bs.beginnerButton = Kit.Button("beginnerButton", bs.selectionPanel.transform, "初级");
            bs.intermediateButton = Kit.Button("intermediateButton", bs.selectionPanel.transform, "中级");
            bs.advancedButton = Kit.Button("advancedButton", bs.selectionPanel.transform, "高级");
            bs.beginnerController = Level<Yschuji>("BeginnerPanel", bs.transform, out bs.beginnerPanel);
            bs.intermediateController = Level<Yszhongji>("IntermediatePanel", bs.transform, out bs.intermediatePanel);
            bs.advancedController = Level<Yszhongji>("AdvancedPanel", bs.transform, out bs.advancedPanel);

            var qh = Kit.Add<qiehuanbeijing>("qiehuanbeijing", canvas);
            qh.image02 = Kit.Panel("image02", qh.transform);
            qh.image06 = Kit.Panel("image06", qh.transform);
            qh.image08 = Kit.Panel("image08", qh.transform);
            qh.xuanze = Kit.Panel("xuanze", qh.transform);
            qh.jiandanButton = Kit.Button("jiandanButton", qh.xuanze.transform, "简单");
            qh.zhongdengButton = Kit.Button("zhongdengButton", qh.xuanze.transform, "中等");
            qh.kunnanButton = Kit.Button("kunnanButton", qh.xuanze.transform, "困难");
            qh.tuichuButton = Kit.Button("tuichuButton", qh.transform, "退出");
        }

        // a level panel with two image groups, each a pair of images, and its controller on an object that stays active
        static T Level<T>(string name, Transform system, out GameObject panel) where T : Yschuji
        {
            panel = Kit.Panel(name, system.parent);
            var controller = Kit.Add<T>(name.Replace("Panel", "Controller"), system);
            controller.imageGroups = new List<Yschuji.ImageGroup>();
            for (int g = 1; g <= 2; g++)
            {
                var group = Kit.Go("Group" + g, panel.transform);
                controller.imageGroups.Add(new Yschuji.ImageGroup
                {
                    groupName = "Group" + g, groupObject = group,
                    image1 = Kit.Add<Image>("Image1", group.transform), image2 = Kit.Add<Image>("Image2", group.transform),
                });
            }
            return controller;
        }
    }
}
