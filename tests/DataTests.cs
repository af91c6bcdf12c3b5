/*
 * Each test builds a game data object, feeds it the kind of input the game reads, and asserts on
 * the fields that come back, without loading a scene. The stored game goes through a full MiniJSON
 * encode and decode. The shop answer and the settings start from a Hashtable that
 * MiniJsonExtensions parses from a literal JSON string. The state machine test drives
 * FiniteStateAutomaton by hand with SetState and Step, and a RecordingState writes every hook call
 * into a shared log so the order of the hooks can be compared as a list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// Rules of the game's data classes that need no scene.
public class DataTests
{
    [Fact]
    public void StoredGameRoundTripKeepsTileStatesAsLoadOccupiedTilesReadsThem()
    {
        var data = new StoredGameData { score = 12, movesMade = 7, timeLeft = 4.5f, linesBurned = 1, bestScoreReached = true };
        data.tiles = new List<Hashtable>
        {
            new Hashtable { { "x", 1 }, { "y", 2 }, { "s", TileState.OCCUPIED } },
            new Hashtable { { "x", 3 }, { "y", 0 }, { "s", TileState.PLAYER } },
        };

        // The tiles go out as Hashtables holding enum values and are read back through the generic
        // decoder, so the checks below convert with Convert.ToInt32, which accepts either a boxed
        // enum or a plain number in the Hashtable.
        StoredGameData back = MiniJsonExtensions.toObject<StoredGameData>(MiniJSON.jsonEncode(data));

        Assert.Equal(12, back.score);
        Assert.Equal(7, back.movesMade);
        Assert.Equal(4.5f, back.timeLeft);
        Assert.True(back.bestScoreReached);
        Assert.Equal(2, back.tiles.Count);
        Assert.Equal((int)TileState.OCCUPIED, System.Convert.ToInt32(back.tiles[0]["s"]));
        Assert.Equal((int)TileState.PLAYER, System.Convert.ToInt32(back.tiles[1]["s"]));
        Assert.Equal(3, System.Convert.ToInt32(back.tiles[1]["x"]));
    }

    [Fact]
    public void ShopResponseParsesProductsPricesAndTime()
    {
        // Three products: the first has items, a price flagged ex with one item of quantity 0.99,
        // and a title; the second has only an s; the third has a price with no items, and no it
        // list.
        string answer = "{\"code\":200,\"z\":1700000000,\"d\":[{\"s\":\"no_ads\",\"it\":[{\"s\":\"no_ads\",\"q\":1}]," +
                        "\"pr\":[{\"ex\":1,\"it\":[{\"s\":\"no_ads\",\"q\":0.99}]}],\"tl\":\"No ads\",\"q\":1}," +
                        "{\"s\":\"bare\"},{\"s\":\"free\",\"pr\":[{\"ex\":1}]}]}";
        var response = new ShopResponse(MiniJsonExtensions.hashtableFromJson(answer));

        Assert.Equal(Response.CODE_OK, response.code);
        Assert.Equal(1700000000, response.time);
        Assert.Equal(3, response.products.Length);
        Product product = response.products[0];
        Assert.Equal("no_ads", product.sku);
        Assert.Equal("No ads", product.title);
        Assert.True(product.prices[0].isExternal);
        Assert.Equal("no_ads", product.externalPrice.sku);
        // The last argument is the number of decimal places to compare, because 0.99 parsed into a
        // float is not exact.
        Assert.Equal(0.99f, product.externalPrice.quantity, 3);
        Assert.Equal(1, product.items[0].quantity);

        // A product without prices, or whose price has no items, has no external price.
        Assert.All(response.products.Skip(1), p => Assert.Null(p.externalPrice));
        // The third product has no it list, so its SKU list is empty rather than null.
        Assert.Empty(response.products[2].GetItemsSKU());
    }

    [Fact]
    public void GameSettingsFromJsonKeepsDefaultsForMissingKeys()
    {
        var settings = new GameSettingsData();
        // The JSON sets only two keys, so the next two asserts check the values GameSettingsData
        // keeps for the keys it leaves out.
        settings.FromJson(MiniJsonExtensions.hashtableFromJson("{\"timeModeLimit\":45,\"fillPersentEndless\":50.2}"));

        Assert.Equal(45, settings.timeModeLimit);
        Assert.Equal(50.2f, settings.fillPersentEndless);
        Assert.Equal(3f, settings.timeModeLineBurnBonus);
        Assert.Equal(30f, settings.fillStartPersentEndless);
    }

    /// <summary>
    /// Logs each hook under its own name into a list the test shares between states, and returns
    /// next from OnStateWorking, so the test chooses what each Step does by setting that field.
    /// </summary>
    private class RecordingState : BaseState
    {
        public readonly string name;
        public readonly List<string> log;
        public StateResult next = StateResult.KeepCurrentState;

        public RecordingState(string name, List<string> log)
        {
            this.name = name;
            this.log = log;
        }

        public override void OnStateStarting(FiniteStateAutomaton fsa)
        {
            // The base hooks are still called first, so whatever BaseState does in them, such as
            // what ends up in previousState or Finished, still happens. Starting also logs the
            // automaton's current state at that moment.
            base.OnStateStarting(fsa);
            log.Add(name + ".Starting(cur=" + (fsa.curState == null ? "-" : ((RecordingState)fsa.curState).name) + ")");
        }

        public override void OnStateStarted(FiniteStateAutomaton fsa) { log.Add(name + ".Started"); }

        public override void OnStateFinishing(FiniteStateAutomaton fsa) { base.OnStateFinishing(fsa); log.Add(name + ".Finishing"); }

        public override void OnStateFinished(FiniteStateAutomaton fsa) { base.OnStateFinished(fsa); log.Add(name + ".Finished"); }

        public override StateResult OnStateWorking(FiniteStateAutomaton fsa) { return next; }
    }

    [Fact]
    public void StateMachineRunsHooksInOrderAndEndsOnTerminate()
    {
        var log = new List<string>();
        // Until a state is set, nothing has run, so the automaton is not finished.
        var fsa = new FiniteStateAutomaton(this);
        Assert.False(fsa.isFinished);
        var a = new RecordingState("a", log);
        var b = new RecordingState("b", log);
        bool finished = false;
        a.Finished = () => finished = true;

        // SetState runs the hooks at once: a.Starting sees no current state, then a.Started.
        fsa.SetState(a);
        a.next = new StateResult(StateResult.Code.RunNewState, b);
        // With RunNewState the old state starts finishing before the new one starts, and it
        // finishes only after b has started. b.Starting still sees a as the current state, so the
        // switch happens after both of those hooks.
        fsa.Step();

        Assert.Equal(new[] { "a.Starting(cur=-)", "a.Started", "a.Finishing", "b.Starting(cur=a)", "a.Finished", "b.Started" }, log);
        Assert.True(finished);
        Assert.Same(a, b.previousState);
        Assert.Same(b, fsa.curState);

        // Terminate ends the automaton, and isFinished turns true on the same Step.
        b.next = StateResult.Terminate;
        fsa.Step();
        Assert.True(fsa.isFinished);

        // A zeroed result counts as an internal error and clears the state too.
        fsa.SetState(a);
        a.next = default(StateResult);
        fsa.Step();
        Assert.Null(fsa.curState);
    }
}
