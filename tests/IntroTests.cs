/*
 * Plays through the Intro scene's pieces with simulated pointer events and Host's clock, asserting
 * sprite names, colours, active flags, sounds and text. The first test times the ritual from the
 * mirror click to the Game scene; the second checks the small mirror's reveal and ResetMirror; the
 * third paints a scratch mask with a moving mouse.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

public class IntroTests
{
    [Fact]
    public void MirrorRitualRunsThroughToTheGameScene()
    {
        Load("Intro");
        Pointer("Mirror");
        Assert.Equal("mirror drawn", At<SpriteRenderer>("Mirror").sprite.name);
        // 2.2 s after the click the cover is gone, and the catch button shows its label in red.
        Host.Run(2.2f);
        Assert.False(At("Mirror/FadeCover").activeSelf);
        Assert.Equal("ЖМИ", At<Text>("Canvas/CatchButton/Text").text);
        Assert.Equal(Color.red, At<Image>("Canvas/CatchButton").color);
        Vector3 rest = At("Canvas/CatchButton").transform.localPosition;
        Host.Run(0.5f);
        // Half a second later the button has moved from where it first stood.
        Assert.NotEqual(rest, At("Canvas/CatchButton").transform.localPosition);
        for (int i = 1; i <= 3; i++)
        {
            Pointer("Canvas/CatchButton");
            Assert.Equal($"Поймай кнопку! ({i}/3)", Text("Canvas/Instruction"));
        }
        // After the third catch the button is hidden within 0.6 s; the later runs step through the
        // final sprite, the sound, the hand, the slides and the scene change.
        Host.Run(0.6f);
        Assert.False(At("Canvas/CatchButton").activeSelf);
        Host.Run(2f);
        Assert.Equal("mirror final", At<SpriteRenderer>("Mirror").sprite.name);
        Assert.True(At<AudioSource>("VioletSound").isPlaying);
        Host.Run(1f);
        Assert.True(At("WitchHand").activeSelf);
        Host.Run(1f);
        Assert.True(At("Canvas/DarkScreen").activeSelf);
        Assert.True(At("Canvas/Slide1").activeSelf);
        Host.Run(2.5f);
        Assert.True(At("Canvas/Slide2").activeSelf);
        Host.Run(5.6f);
        Assert.Equal("Game", Host.SceneName);
        Assert.NotNull(Object.FindObjectOfType<GameManager>());
    }

    [Fact]
    public void MirrorClickRevealsOnceAndResets()
    {
        Load("Intro");
        SpriteRenderer cover = At<SpriteRenderer>("SmallMirror/FadeCover");
        Pointer("SmallMirror");
        Assert.Equal("small mirror drawn", At<SpriteRenderer>("SmallMirror").sprite.name);
        // At 0.75 s the cover is about half faded; by 1.75 s it is switched off.
        Host.Run(0.75f);
        Assert.InRange(cover.color.a, 0.4f, 0.6f);
        Host.Run(1f);
        Assert.False(cover.gameObject.activeSelf);

        At<MirrorClickDraw>("SmallMirror").ResetMirror();
        Assert.Equal("small mirror", At<SpriteRenderer>("SmallMirror").sprite.name);
        Assert.True(cover.gameObject.activeSelf);
        Assert.Equal(1f, cover.color.a);
        Pointer("SmallMirror");
        Host.Run(2f);
        // A click after a finished reveal does not restart the fade, so the cover alpha stays at
        // 0.
        Pointer("SmallMirror");
        Host.Run(0.2f);
        Assert.Equal(0f, cover.color.a);
    }

    [Fact]
    public void ScratchWritesBrushAlphaIntoTheMask()
    {
        Load("Intro");
        Texture2D mask = At<SpriteMask>("Scratch/Mask").sprite.texture;
        Assert.Equal(0f, mask.GetPixel(64, 64).a);
        // The drawing is 128 pixels wide at (-6, 0); screen x 312 is world x -6.
        Input.mousePosition = new Vector3(312, 540, 0);
        Pointer("Scratch", "down");
        // The brush paints the pixel under the mouse but not the one 46 rows higher in the
        // texture.
        Assert.True(mask.GetPixel(64, 64).a > 0.7f);
        Assert.Equal(0f, mask.GetPixel(64, 110).a);
        Input.mousePosition = new Vector3(312, 570, 0);
        Pointer("Scratch", "drag");
        Assert.True(mask.GetPixel(64, 91).a > 0.7f);
        // Once the pointer is released, dragging paints nothing at the new spot.
        Pointer("Scratch", "up");
        Input.mousePosition = new Vector3(360, 540, 0);
        Pointer("Scratch", "drag");
        Assert.Equal(0f, mask.GetPixel(108, 64).a);
    }
}
