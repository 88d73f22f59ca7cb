// The effects and pools that no screen uses (FadingImage, TilePoolManager, the
// Utils movers and faders, FadeAlpha), and ScoreCounter, which the classic HUD counts with.
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EffectsTests
{
    /// <summary>
    /// Fixed step that each frame of these tests advances. The expected values below correspond to
    /// a 1/30 s step: for example, six frames of a fade at 2 per second give 0.4.
    /// </summary>
    const float Frame = HostSession.FrameTime;

    /// <summary>
    /// Advances the engine n fixed steps, so elapsed time is n times Frame. An n of 0 does nothing.
    /// </summary>
    static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Engine.Step(Frame);
        }
    }

    /// <summary>
    /// Builds a new, active GameObject with one component added per listed type, in the order
    /// given.
    /// </summary>
    static GameObject Make(string name, params System.Type[] components)
    {
        var go = new GameObject(name);
        foreach (var type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    /// <summary>
    /// Each call makes a new runner object carrying its own Utils component to host the coroutine,
    /// so several coroutines run side by side without sharing a host.
    /// </summary>
    static Coroutine Run(IEnumerator routine) => Make("runner", typeof(Utils)).GetComponent<Utils>().StartCoroutine(routine);

    [Fact]
    public void FadingImage_FadesAtOneOverTheTimeToItsBound_AndStopsThere()
    {
        TestGame.Start();
        var fading = Make("fade", typeof(Image), typeof(FadingImage)).GetComponent<FadingImage>();
        var image = fading.GetComponent<Image>();
        // Right after FadeIn, before any frame, alpha reads 0. At 1/0.5 = 2 per second, six frames
        // (0.2 s) give 0.4, and sixteen frames reach 1 and hold it.
        fading.FadeIn(0.5f);
        Assert.Equal(0, image.color.a);
        Frames(6);
        Assert.Equal(0.4f, image.color.a, 3);
        Frames(10);
        Assert.Equal(1, image.color.a);
        // Setting alpha by hand after the fade has ended must stick, which shows the fade has
        // stopped.
        image.color = new Color(1, 1, 1, 0.5f);
        Frames(3);
        Assert.Equal(0.5f, image.color.a);

        // The expected 0.5 after fifteen frames (0.5 s at one unit per second) means the fade-out
        // runs from 1, not from the hand-set 0.5. Thirty-five frames reach 0.
        fading.FadeOut(1);
        Frames(15);
        Assert.Equal(0.5f, image.color.a, 3);
        Frames(20);
        Assert.Equal(0, image.color.a);
        // Show(true) puts alpha straight back to 1.
        fading.Show(true);
        Frames(3);
        Assert.Equal(1, image.color.a);
    }

    [Fact]
    public void TilePool_HandsOutItsCopiesInTurn_AndTakesBackOnlyItsOwn()
    {
        TestGame.Start();
        // The pool stays inactive while the manager is added, since Unity defers a component's
        // Awake on an inactive object. This lets prefabPool and maxObject be set first; activation
        // then makes the three copies as children, each left inactive.
        var pool = new GameObject("pool");
        pool.SetActive(false);
        var manager = pool.AddComponent<TilePoolManager>();
        manager.prefabPool = Make("tile", typeof(SpriteRenderer)).transform;
        manager.maxObject = 3;
        pool.SetActive(true);
        Assert.Equal(3, pool.transform.childCount);
        Assert.False(pool.transform.GetChild(0).gameObject.activeSelf);

        // Spawns hand out the children in order and wrap round, so the fourth call returns the
        // first copy again.
        var first = manager.SpawnTile();
        Assert.Same(pool.transform.GetChild(0).gameObject, first);
        Assert.True(first.activeSelf);
        manager.SpawnTile();
        manager.SpawnTile();
        Assert.Same(first, manager.SpawnTile());
        // SpawnObject picks a copy by child index instead of taking the next in turn.
        Assert.Same(pool.transform.GetChild(2).gameObject, manager.SpawnObject(2));

        manager.DeSpawn(first);
        Assert.False(first.activeSelf);
        // An object that is not one of the pool's children stays active after DeSpawn.
        var stranger = Make("stranger");
        manager.DeSpawn(stranger);
        Assert.True(stranger.activeSelf);
    }

    [Fact]
    public void Movers_ReachTheirEnd_AtTheGivenSpeedOrInTheGivenTime()
    {
        TestGame.Start();
        var bySpeed = Make("bySpeed");
        // At 3 units per second toward x = 3, fifteen frames (0.5 s) give 1.5, with up to one
        // further 0.1 step allowed. The timed mover goes from y = 2 to 4 over 1 s, so it is at 3
        // halfway. After 35 frames both sit exactly on their ends.
        Run(Utils.MoveOverSpeed(bySpeed, new Vector3(3, 0, 0), 3));
        var byTime = Make("byTime");
        byTime.transform.position = new Vector3(0, 2, 0);
        Run(Utils.MoveOverSeconds(byTime, new Vector3(0, 4, 0), 1));
        Frames(15);
        Assert.InRange(bySpeed.transform.position.x, 1.5f, 1.5f + 0.1f + 1e-4f);
        Assert.Equal(3f, byTime.transform.position.y, 1);
        Frames(20);
        Assert.True(bySpeed.transform.position == new Vector3(3, 0, 0));
        Assert.True(byTime.transform.position == new Vector3(0, 4, 0));
    }

    [Fact]
    public void Faders_FadeImagesAndSprites_OverTheirSeconds()
    {
        TestGame.Start();
        var image = Make("image", typeof(Image)).GetComponent<Image>();
        image.color = new Color(1, 0, 0, 0);
        var sprite = Make("sprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        // A material is given so the fade-out can be read through sprite.material.color.
        sprite.material = new Material("m");
        var fadeAlpha = Make("alpha", typeof(Image)).GetComponent<Image>();
        Run(Utils.FadeInOverSeconds(image.gameObject, 1));
        Run(Utils.FadeOutOverSeconds(sprite.gameObject, 1));
        Run(Utils.FadeAlpha(fadeAlpha, 0.1f, 0.8f, 0.2f, 0.5f));
        // After ten frames (1/3 s) of one-second fades, the fade-in is at 1/3 and the fade-out at
        // 2/3. FadeAlpha's image is expected at 1 at this point and at 0.8 once done.
        Frames(10);
        Assert.Equal(1f / 3, image.color.a, 2);
        Assert.Equal(2f / 3, sprite.material.color.a, 2);
        Assert.Equal(1, fadeAlpha.color.a);
        Frames(5);
        Assert.Equal(0.5f, image.color.a, 2);
        Assert.Equal(0.5f, sprite.material.color.a, 2);
        Frames(30);
        // The fade-in ends within one frame's step of its bound, the fade-out on it; each stays there.
        Assert.InRange(image.color.a, 1 - Frame - 1e-3f, 1);
        // The fade-in changes only alpha: red and green keep their starting 1 and 0.
        Assert.Equal((1f, 0f), (image.color.r, image.color.g));
        Assert.Equal(0, sprite.material.color.a);
        Assert.Equal(0.8f, fadeAlpha.color.a, 3);
        // Five more frames must leave all three alphas unchanged, proving every fade has ended.
        float[] before = { image.color.a, sprite.material.color.a, fadeAlpha.color.a };
        Frames(5);
        Assert.Equal(before, new[] { image.color.a, sprite.material.color.a, fadeAlpha.color.a });
    }

    [Fact]
    public void ScoreCounter_CountsUpOnePointATickToItsTarget_ABonusDuringACountRaisesTheTarget()
    {
        TestGame.Start();
        var text = Make("score", typeof(TextMeshProUGUI), typeof(ScoreCounter)).GetComponent<TextMeshProUGUI>();
        var counter = text.GetComponent<ScoreCounter>();
        Frames(1);
        // From 12 with 3 added, the target is 15 and one tick shows 13. Adding 4 mid-count raises
        // the target to 19, so five ticks read 18 and ten more stop at 19. A further 2 lands on 21
        // after five frames.
        counter.InitScore(12);
        counter.AddScore(3);
        Frames(1);
        Assert.Equal("13", text.text);
        counter.AddScore(4);
        Frames(5);
        Assert.Equal("18", text.text);
        Frames(10);
        Assert.Equal("19", text.text);
        counter.AddScore(2);
        Frames(5);
        Assert.Equal("21", text.text);
    }
}
