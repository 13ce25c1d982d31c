// Scene "Bf" (BfGameManager): the video player. The start panel leads to local video (the Windows open-file dialog,
// the history list) or online video (link buttons that open the browser); the play panel plays on the manager's
// VideoPlayer beside the rotating grating panel.
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the Bf scene in code. It puts four sibling panels under one canvas, adds each panel's
    /// UI component and fills its fields, then hands all four panels to a manager object.
    /// </summary>
    public static class Bf
    {
        public const string Name = "Bf";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;

            // The panels are created in the order start, select, web, play, all under the same
            // canvas. Under uGUI sibling order, later siblings draw above earlier ones.
            var start = Kit.Panel("StartPanel", canvas);
            var startUi = start.AddComponent<BfStartPanel>();
            // Each Kit.Set call names its target field by a string. That string must match a field
            // on the component exactly, and the compiler does not check it.
            Kit.Set(startUi, "titleText", Kit.Add<Text>("TitleText", start.transform));
            Kit.Set(startUi, "localVideoButton", Kit.Button("LocalVideoButton", start.transform, "本地视频"));
            Kit.Set(startUi, "onlineVideoButton", Kit.Button("OnlineVideoButton", start.transform, "在线视频"));

            var select = Kit.Panel("SelectPanel", canvas);
            var selectUi = select.AddComponent<BfSelectPanel>();
            Kit.Set(selectUi, "titleText", Kit.Add<Text>("TitleText", select.transform));
            Kit.Set(selectUi, "statusText", Kit.Add<Text>("StatusText", select.transform));
            Kit.Set(selectUi, "openVideoButton", Kit.Button("OpenVideoButton", select.transform, "打开视频"));
            Kit.Set(selectUi, "useDefaultVideoButton", Kit.Button("UseDefaultVideoButton", select.transform, "默认视频"));
            Kit.Set(selectUi, "onlineVideoButton", Kit.Button("OnlineVideoButton", select.transform, "在线视频"));
            Kit.Set(selectUi, "backToModeSelectButton", Kit.Button("BackToModeSelectButton", select.transform, "返回"));
            // The container made just below is both the ScrollRect's content and the select
            // panel's historyContainer. Rows placed into historyContainer are therefore what the
            // scroll view scrolls.
            var scroll = Kit.Add<ScrollRect>("HistoryScrollView", select.transform);
            var list = (RectTransform)Kit.Go("HistoryContainer", scroll.transform).transform;
            scroll.content = list;
            Kit.Set(selectUi, "historyScrollRect", scroll);
            Kit.Set(selectUi, "historyContainer", list);
            // The history row is a prefab passed to the select panel as historyItemPrefab. Its
            // four child fields are wired once here, and Unity's instantiation carries those child
            // references into each copy.
            var item = Kit.Prefab("HistoryItem", typeof(RectTransform), typeof(Image), typeof(BfHistoryItem));
            var itemUi = item.GetComponent<BfHistoryItem>();
            Kit.Set(itemUi, "videoNameText", Kit.Add<Text>("VideoNameText", item.transform));
            Kit.Set(itemUi, "playTimeText", Kit.Add<Text>("PlayTimeText", item.transform));
            Kit.Set(itemUi, "playButton", Kit.Button("PlayButton", item.transform, "播放"));
            Kit.Set(itemUi, "deleteButton", Kit.Button("DeleteButton", item.transform, "删除"));
            Kit.Set(selectUi, "historyItemPrefab", item);

            // online video: link buttons in two rows; their addresses are inspector data, not in the code
            var web = Kit.Panel("WebViewPanel", canvas);
            var webUi = web.AddComponent<BfWebViewPanel>();
            Kit.Set(webUi, "statusText", Kit.Add<Text>("StatusText", web.transform));
            Kit.Set(webUi, "backButton", Kit.Button("BackButton", web.transform, "返回"));
            Kit.Set(webUi, "refreshButton", Kit.Button("RefreshButton", web.transform, "刷新"));
            // Both rows of link buttons sit under the single SelectionContent object, which is
            // also handed over as selectionContentRoot.
            var links = Kit.Go("SelectionContent", web.transform).transform;
            Kit.Set(webUi, "selectionContentRoot", links.gameObject);
            // Buttons and addresses pair up by index within each level: level one has two buttons
            // and two addresses, level two has one of each. A new button needs its address at the
            // same position in the matching array.
            Kit.Set(webUi, "levelOneVideoButtons", new[] { Kit.Button("ErgeButton", links, "儿歌"), Kit.Button("QimengButton", links, "启蒙") });
            Kit.Set(webUi, "levelOneVideoUrls", new[] { "https://example.com/erge", "https://example.com/qimeng" });
            Kit.Set(webUi, "levelTwoVideoButtons", new[] { Kit.Button("DianyingButton", links, "电影") });
            Kit.Set(webUi, "levelTwoVideoUrls", new[] { "https://example.com/dianying" });

            var play = Kit.Panel("PlayPanel", canvas);
            var playUi = play.AddComponent<BfPlayPanel>();
            // The raster panel is a child of the play panel, so deactivating the play panel also
            // hides it.
            var raster = Kit.Panel("RasterPanel", play.transform);
            Kit.Set(raster.AddComponent<BfRasterPanel>(), "displayImage", Kit.Add<Image>("DisplayImage", raster.transform));
            Kit.Set(playUi, "rasterPanel", raster);
            // The playback controls are grouped under LocalVideoRoot, a second child of the play
            // panel exposed as localVideoRoot. That group can be switched on and off apart from
            // the raster panel.
            var local = Kit.Panel("LocalVideoRoot", play.transform).transform;
            Kit.Set(playUi, "localVideoRoot", local.gameObject);
            Kit.Set(playUi, "videoDisplay", Kit.Add<RawImage>("VideoDisplay", local));
            Kit.Set(playUi, "statusText", Kit.Add<Text>("StatusText", local));
            Kit.Set(playUi, "timeText", Kit.Add<Text>("TimeText", local));
            var slider = Kit.Add<Slider>("ProgressSlider", local);
            var bar = (RectTransform)slider.transform;
            // The anchors run from x 0 to 1 at y 0, and sizeDelta adds zero width and 40 height.
            // The bar therefore stretches across the root's full width as a 40-unit strip along
            // its bottom edge.
            bar.anchorMin = Vector2.zero; bar.anchorMax = new Vector2(1, 0); bar.sizeDelta = new Vector2(0, 40);
            Kit.Set(playUi, "progressSlider", slider);
            // This is the only button here created without a label argument.
            Kit.Set(playUi, "playPauseButton", Kit.Button("PlayPauseButton", local));
            Kit.Set(playUi, "backButton", Kit.Button("BackButton", local, "返回"));
            Kit.Set(playUi, "localPanelBackButton", Kit.Button("LocalPanelBackButton", local, "返回选择"));

            // the manager with its VideoPlayer on the same object, and the history kept across scenes
            var gm = Kit.Go("BfGameManager", null, typeof(VideoPlayer), typeof(BfGameManager)).GetComponent<BfGameManager>();
            Kit.Set(gm, "startPanel", start);
            Kit.Set(gm, "selectPanel", select);
            Kit.Set(gm, "webViewPanel", web);
            Kit.Set(gm, "playPanel", play);
            // The history manager is its own top-level object, outside the canvas.
            Kit.Set(gm, "historyManager", Kit.Add<BfHistoryManager>("BfHistoryManager"));
        }
    }
}
