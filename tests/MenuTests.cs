/*
 * Drives the main menu: slide animations of the background, quitting, opening the room scene, and
 * the dropdown sample scene. Each fact restarts the program, and the assembly attribute serializes
 * all test classes because they share the one program.
 */
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MenuTests
{
    public MenuTests()
    {
        Program.Start();
    }

    private static RectTransform Background => (RectTransform)Program.Find("Background").transform;

    [Fact]
    public void EachSlideRunsToItsEndAndBlocksTheOther()
    {
        // A second click during a running slide is ignored. Multiplayer followed by Return ends at
        // −960, and the reverse order ends at 960.
        Program.Run("click MultiplayerButton");
        Program.Run("click ReturnButton");
        Program.Run("wait 2");
        Assert.Equal(-960f, Background.offsetMin.x);
        Assert.Equal(-960f, Background.offsetMax.x);

        Program.Run("click ReturnButton");
        Program.Run("click MultiplayerButton");
        Program.Run("wait 2");
        Assert.Equal(960f, Background.offsetMin.x);
    }

    [Fact]
    public void QuitQuitsAndTheRoomButtonOpensSceneOne()
    {
        bool quit = false;
        // The handler sets the flag only when the application raises quitting.
        Application.quitting += () => quit = true;
        Program.Run("click QuitButton");
        Assert.True(quit);

        Program.Run("click RoomButton");
        Assert.NotNull(Program.Find("RoomCreator"));
    }

    [Fact]
    public void DropdownSampleShowsBothValuesOnlyAfterASelection()
    {
        // The label shows an error until both dropdowns have a choice; then it prints the two
        // indices as "first - second".
        Program.Run("scene DropdownSample");
        Program.Run("click Button");
        Assert.Equal("Error: Please make a selection", Program.Find("Text").GetComponent<TextMeshProUGUI>().text);

        Program.Run("select DropdownWithoutPlaceholder 1");
        Program.Run("select DropdownWithPlaceholder 0");
        Program.Run("click Button");
        Assert.Equal("Selected values:\n1 - 0", Program.Find("Text").GetComponent<TextMeshProUGUI>().text);
    }
}
