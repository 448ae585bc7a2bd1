/*
 * Checks the game's Environment inside a full test scene: the branch layout a seed gives both
 * trees, chops that kill at the first branch met, the stripe kill once per round, replay of a
 * remote player's update, and input gating in a local match. Each test starts a fresh scene with
 * TestScene.Start and sets up a match either through Build or through the scene's text commands.
 * It then asserts on points, lumberjack state, stripe energy or the scene's screen text, and ends
 * with TestScene.NoExceptions.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class EnvironmentTests
{
    /// <summary>
    /// Sets up the environment and its tree objects through the engine. For any mode but single
    /// player it also calls initCurrentTimber for index 0 with PlayerId.One and for index 1 with
    /// PlayerId.Two. The scene's engine is reused, so a second call works on what the first built,
    /// which the first test relies on.
    /// </summary>
    static Environment Build(Scene scene, int envId, int seed, GameMode mode)
    {
        scene.engine.InitEnvironmentAndTimberVariables(envId, seed, mode);
        scene.engine.InitializeEnvironmentTimberObjects();
        if (mode != GameMode.SinglePlayer)
        {
            scene.engine.initCurrentTimber(0, true, PlayerId.One);
            scene.engine.initCurrentTimber(1, true, PlayerId.Two);
        }
        return scene.engine.environment;
    }

    static int[] Branches(TreeManager tree)
    {
        // Reads tree.GetBranch for every level from 0 to TreeManager.Height - 1; the new int array
        // only fixes the length, and its zero values are never read by the selector.
        return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(new int[TreeManager.Height], (b, i) => tree.GetBranch(i)));
    }

    /// One seed gives both trees (and a rebuild) the same branches; chops kill at the first branch met; one player keeps tree 0.
    [Fact]
    public void SeededTreesMatchAndTheFirstBranchMetKills()
    {
        Scene scene = TestScene.Start();
        Environment environment = Build(scene, 2, 4242, GameMode.LocalMultiplayer);
        TreeManager tree = environment.getTreeManager(0);
        TreeManager other = environment.getTreeManager(1);
        int[] branches = Branches(tree);
        Assert.Equal(branches, Branches(other));

        // Walks up to the lowest level that holds a branch; the next assert requires that level to
        // be above 0.
        int level = 0;
        while (branches[level] == TreeManager.NoBranch)
        {
            level++;
        }
        Assert.True(level >= 1);
        bool left = branches[level] == TreeManager.LeftBranch;
        // Chops on that branch's side, at tree index 0, level + 2 times. With level 3, chops 1 and
        // 2 score 1 and 2 and leave the lumberjack alive, and chop 3 kills it and scores 3. Chops
        // 4 and 5 change nothing, so the points follow Mathf.Min(i, level).
        for (int i = 1; i <= level + 2; i++)
        {
            environment.handleTreeHited(left, 1, 0);
            Assert.Equal(i >= level, !tree.lumberJack.isAlive());
            Assert.Equal(Mathf.Min(i, level), scene.engine.GetPlayerPoints(PlayerId.One));
        }
        // Tree 1 was never chopped, so player Two still has no points.
        Assert.Equal(0, scene.engine.GetPlayerPoints(PlayerId.Two));

        // Rebuilding with the same id, seed and mode gives back the same Environment object. Both
        // trees get the same branches as before, and tree 0's points are back to 0.
        Assert.Same(environment, Build(scene, 2, 4242, GameMode.LocalMultiplayer));
        Assert.Equal(branches, Branches(tree));
        Assert.Equal(branches, Branches(other));
        Assert.Equal(0, tree.Points);

        // Switching to single player leaves one player on the same tree 0 with a live lumberjack.
        // After 0.1 seconds of frames, tree 1 converts to false, which is how the stub's Object
        // reports a destroyed or missing object.
        Build(scene, 2, 4242, GameMode.SinglePlayer);
        Assert.Equal(1, environment.PlayerCount);
        Assert.Same(tree, environment.getTreeManager(0));
        Assert.True(tree.lumberJack.isAlive());
        scene.Run(0.1f);
        Assert.False(other);
        TestScene.NoExceptions();
    }

    /// The stripe kills player Two at One's far end and One at Two's, once per round; only the deciding side moves it.
    [Fact]
    public void StripeKillsThePlayerAtTheEndOnce()
    {
        Scene scene = TestScene.Start();
        Environment environment = Build(scene, 1, 7, GameMode.LocalMultiplayer);
        Lumberjack one = environment.getTreeManager(0).lumberJack;
        Lumberjack two = environment.getTreeManager(1).lumberJack;
        // Runs once with One cutting and once with Two; each round starts from a fresh Initialize
        // of the stripe.
        for (int end = 0; end < 2; end++)
        {
            PlayerId cutter = end == 0 ? PlayerId.One : PlayerId.Two;
            Lumberjack loser = end == 0 ? two : one;
            scene.stripe.Initialize(GameMode.LocalMultiplayer, scene.multiplayerManager);
            // Nine cuts by the cutter leave both lumberjacks alive; the tenth kills the other
            // side's lumberjack and not the cutter's.
            for (int i = 0; i < 9; i++)
            {
                scene.stripe.HandleTreeCut(cutter, false);
            }
            Assert.True(one.isAlive() && two.isAlive());
            scene.stripe.HandleTreeCut(cutter, false);
            Assert.False(loser.isAlive());
            Assert.True((end == 0 ? one : two).isAlive());
            // After setTimberPlaying with 1 - (int)cutter, the loser is alive following one more
            // cut, so that extra cut does not kill a second time.
            environment.setTimberPlaying(1 - (int)cutter);
            scene.stripe.HandleTreeCut(cutter, false);
            Assert.True(loser.isAlive());
        }

        // In network mode a single cut by One puts the server energy at 0.5, and UpdateStripEnergy
        // then sets it outright to 0.25. In single player with a null manager, the same update is
        // not taken and the value reads 0.5.
        scene.stripe.Initialize(GameMode.NetworkMultiplayer, scene.multiplayerManager);
        scene.stripe.HandleTreeCut(PlayerId.One, false);
        Assert.Equal(0.5f, scene.stripe.GetServerEnergy);
        scene.stripe.UpdateStripEnergy(0.25f);
        Assert.Equal(0.25f, scene.stripe.GetServerEnergy);
        scene.stripe.Initialize(GameMode.SinglePlayer, null);
        scene.stripe.HandleTreeCut(PlayerId.One, true);
        scene.stripe.UpdateStripEnergy(0.25f);
        Assert.Equal(0.5f, scene.stripe.GetServerEnergy);
        TestScene.NoExceptions();
    }

    /// A replayed update cuts the remote tree and shows its energy; ids past the trees are ignored.
    [Fact]
    public void ReplayedUpdateCutsTheRemoteTreeAndOutOfRangeIdsAreIgnored()
    {
        Scene scene = TestScene.Start();
        Environment environment = Build(scene, 3, 99, GameMode.NetworkMultiplayer);
        scene.stripe.Initialize(GameMode.NetworkMultiplayer, scene.multiplayerManager);
        // Round-trips the message through ToBytes and ReadMessage, so the test replays the decoded
        // copy and not the constructed object.
        PlayerUpdateMessage msg = BaseServerMessage.ReadMessage<PlayerUpdateMessage>(
            new PlayerUpdateMessage(new byte[] { 0, 1 }, new byte[] { 1, 1 }, 0.3f).ToBytes());
        // Replaying the update on tree 1 gives player Two 2 points, puts that lumberjack on the
        // left and sets the stripe energy to 0.3, while player One stays at 0.
        scene.engine.updateLumberJack(1, msg);
        Assert.Equal(2, scene.engine.GetPlayerPoints(PlayerId.Two));
        Assert.True(environment.getTreeManager(1).lumberJack.isLeft);
        Assert.Equal(0, scene.engine.GetPlayerPoints(PlayerId.One));
        Assert.Equal(0.3f, scene.stripe.GetServerEnergy);

        // Calls with tree index 2 or 5, or with the Game_Over ids, must not throw. Afterwards tree
        // 2 is null, the Game_Over id has no points and tree 0's lumberjack is still alive.
        environment.updateLumberJack(2, msg);
        environment.handleTreeHited(true, 1, 2);
        environment.killLumberjack(5);
        environment.HandleLumberjackDie(2);
        environment.setTimberPlaying(2);
        environment.setLumberJack(null, true, 2);
        environment.setInptAllowed(PlayerId.Two_Game_Over, true);
        scene.engine.initCurrentTimber(0, true, PlayerId.One_Game_Over);
        Assert.Null(environment.getTreeManager(2));
        Assert.Equal(0, scene.engine.GetPlayerPoints(PlayerId.Two_Game_Over));
        Assert.True(environment.getTreeManager(0).lumberJack.isAlive());
        TestScene.NoExceptions();
    }

    /// In a local match, buttons, clicks and the stick chop only while input is allowed; a click chops the nearest tree.
    [Fact]
    public void InputChopsOnlyWhileAllowedAndClicksGoToTheNearestTree()
    {
        Scene scene = TestScene.Start();
        // Starts a local match through the menu command and runs 4 seconds of frames before any
        // input is sent.
        scene.Command("tap LocalPlay", TextWriter.Null);
        scene.Run(4f);
        Environment environment = scene.engine.environment;
        // Covers each kind of input: a button for each player, clicks at 400 and 900, and a stick
        // push and release. With input barred for both players, none of them may score or move a
        // lumberjack.
        string[] lines = { "press 0 Left", "press 1 Right", "click 400", "click 900", "axis 0 Horizontal -1", "axis 0 Horizontal 0" };
        environment.setInptAllowed(PlayerId.One, false);
        environment.setInptAllowed(PlayerId.Two, false);
        foreach (string line in lines)
        {
            scene.Command(line, TextWriter.Null);
        }
        Assert.Contains("Tree 1: points 0, lumberjack right", scene.Screen());
        Assert.Contains("Tree 2: points 0, lumberjack right", scene.Screen());

        environment.setInptAllowed(PlayerId.One, true);
        environment.setInptAllowed(PlayerId.Two, true);
        // With input allowed, click 400 chops only tree 1 and moves its lumberjack left.
        scene.Command("click 400", TextWriter.Null);
        Assert.Contains("Tree 1: points 1, lumberjack left", scene.Screen());
        Assert.Contains("Tree 2: points 0, lumberjack right", scene.Screen());
        scene.Command("press 0 Right", TextWriter.Null);
        // Click 900 chops only tree 2, while the button just before it chopped tree 1 and moved
        // its lumberjack back to the right.
        scene.Command("click 900", TextWriter.Null);
        Assert.Contains("Tree 1: points 2, lumberjack right", scene.Screen());
        Assert.Contains("Tree 2: points 1, lumberjack right", scene.Screen());
        // The two commands carry the same stick value, yet tree 2 rises by one point only, from 1
        // to 2.
        scene.Command("axis 1 Horizontal 1", TextWriter.Null);
        scene.Command("axis 1 Horizontal 1", TextWriter.Null);
        Assert.Contains("Tree 2: points 2, lumberjack right", scene.Screen());
        TestScene.NoExceptions();
    }
}
