// The host's part, standing in for the Unity player's Test scene: the share test (UMTestScript and
// its image), the messaging test, the wait timer and TMPro's Benchmark03, with the buttons a tester uses.
using TMPro.Examples;
using UnityEngine;
using UnityEngine.UI;

public static class TestScene
{
    public static void Build()
    {
        UMTestScript share = new GameObject("UMTest", typeof(UMTestScript)).GetComponent<UMTestScript>();
        MultiplayerSearchTesting search = new GameObject("SearchTesting", typeof(MultiplayerSearchTesting)).GetComponent<MultiplayerSearchTesting>();
        new GameObject("WaitTimer", typeof(NRPlayerWaitTimer));
        Benchmark03 benchmark = new GameObject("Benchmark", typeof(Benchmark03)).GetComponent<Benchmark03>();
        benchmark.SpawnType = 0;
        benchmark.TheFont = new Font { name = "Blank" };

        Transform canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        share.screenshotImage = Assets.Child(canvas, "Screenshot", typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
        Assets.NewButton(canvas, "EmailButton", share.EmailShare);
        Assets.NewButton(canvas, "ShareButton", share.DefaultShare);
        Assets.NewButton(canvas, "SaveButton", share.SaveImage);
        Assets.NewButton(canvas, "MessageButton", search.HighQualityMessagingSystem);
    }
}
