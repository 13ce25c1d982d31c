/*
 * Checks PanelKeyMapping both ways: from a key to a panel name or training type, from a panel name
 * to a key, and from a training type back to a key. It also covers unknown, empty and null input.
 */
using System;
using System.Collections.Generic;
using TrProject.Data;
using Xunit;

public class PanelKeyMappingTests
{
    [Fact]
    public void KeysMapToPanelsAndTrainingTypes()
    {
        Assert.Equal("LitiPanel", PanelKeyMapping.GetPanelName("litishi"));
        Assert.Equal("调节训练", PanelKeyMapping.GetTrainingType("tiaojie"));
        Assert.Null(PanelKeyMapping.GetPanelName("nosuchkey"));
        Assert.Null(PanelKeyMapping.GetTrainingType("nosuchkey"));
        // Null keys throw ArgumentNullException in both forward lookups, while unknown keys return
        // null.
        Assert.Throws<ArgumentNullException>(() => PanelKeyMapping.GetPanelName(null));
        Assert.Throws<ArgumentNullException>(() => PanelKeyMapping.GetTrainingType(null));
    }

    [Fact]
    public void PanelNamesResolveExactlyThenIgnoringCaseThenByKeyword()
    {
        // An exact panel name resolves directly.
        Assert.Equal("jingxiciji", PanelKeyMapping.GetPanelKey("CijijingxiPanel"));
        // With no exact match, a case-insensitive match resolves the name.
        Assert.Equal("rongheshi", PanelKeyMapping.GetPanelKey("RONGHEPANEL"));
        // With neither, a keyword inside the name resolves it, even with a trailing digit.
        Assert.Equal("tongshishi", PanelKeyMapping.GetPanelKey("TongshiShiPanel2"));
        // "xie" alone is an accommodation panel, "xietong" a brain-vision one
        Assert.Equal("tiaojie", PanelKeyMapping.GetPanelKey("OldXiePanel"));
        Assert.Equal("naoshijue", PanelKeyMapping.GetPanelKey("XietongPanel2"));
        // Null, empty and unmatched names give null instead of throwing.
        Assert.Null(PanelKeyMapping.GetPanelKey(null));
        Assert.Null(PanelKeyMapping.GetPanelKey(""));
        Assert.Null(PanelKeyMapping.GetPanelKey("SettingsPanel"));
    }

    [Fact]
    public void TrainingTypesResolveWholeOrWithoutTheWordTraining()
    {
        Assert.Equal("litishi", PanelKeyMapping.GetPanelKeyByTrainingType("立体视训练"));
        // A training type given without the word 训练 resolves the same way as the whole name.
        Assert.Equal("naoshijue", PanelKeyMapping.GetPanelKeyByTrainingType("脑视觉"));
        Assert.Null(PanelKeyMapping.GetPanelKeyByTrainingType("跑步"));
    }
}
