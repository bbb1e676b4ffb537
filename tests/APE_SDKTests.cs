using System;
using System.IO;
using System.Reflection;
using Ixdalin.APE.SDK;
using Xunit;

public class APE_SDKTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a new APE_SDK.
    /// </summary>
    private readonly APE_SDK sdk = new APE_SDK();

    [Fact]
    public void VersionsAreReadFromTheNativeInterface()
    {
        Assert.Equal("4.0.0.0", sdk.GetExpectedVersion());
        Assert.Equal("4.0.2.0", sdk.GetServerVersion());
    }

    [Fact]
    public void ShowTimeWritesTheNameAndTheTimeFromStartToEnd()
    {
        // Console output is redirected to capture ShowTime's line and restored in finally, even
        // when a call throws.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            sdk.ShowTime("DeletePerson", true);
            sdk.ShowTime("DeletePerson", false);
        }
        finally
        {
            Console.SetOut(console);
        }
        // The time may use a comma or a point as decimal separator, depending on the culture.
        Assert.Matches(@"^DeletePerson: [0-9.,]+ ms", output.ToString());
    }

    [Fact]
    public void DeletePersonDeletesAKnownPersonAndTellsOfItButFailsOnAnUnknownOne()
    {
        APE_PersonChange change = null;
        sdk.ReceivePersonChange += (sender, e) => change = e.apePersonChange;
        APEServer.AddPerson(7);
        Assert.Equal((int)APE_SDK_CS_ReturnValue.SUCCESS, sdk.DeletePerson(new APE_Person { PersonID = 7 }));
        Assert.Equal(APE_ePersonAction.PERSON_DELETED, change.Action);
        Assert.Equal(7, change.PersonID);
        // The first delete removed 7, so the second one fails.
        Assert.Equal((int)APE_SDK_CS_ReturnValue.FAIL, sdk.DeletePerson(7));
    }

    [Fact]
    public void APushedAccessEventArrivesWithEachValue()
    {
        APE_Event pushed = new APE_Event();
        FieldInfo[] fields = typeof(APE_Event).GetFields();
        for (int i = 0; i < fields.Length; i++)
        {
            // Int fields get i + 1 and string fields get "text i", so every value differs and a
            // swapped field fails the compare.
            fields[i].SetValue(pushed, fields[i].FieldType == typeof(int) ? (object)(i + 1) : "text " + i);
        }
        APE_Event received = null;
        sdk.ReceiveEvent += (sender, e) => received = e.evt;
        APEServer.PushEvent(pushed);
        foreach (FieldInfo field in fields)
        {
            Assert.Equal(field.GetValue(pushed), field.GetValue(received));
        }
    }

    [Fact]
    public void APushedEntranceStateAndConfigurationChangeArrive()
    {
        APE_EntranceState state = null;
        bool configurationChanged = false;
        sdk.ReceiveEntranceState += (sender, e) => state = e.est;
        sdk.ReceiveConfigurationChange += (sender, e) => configurationChanged = true;
        APEServer.PushEntranceState(new APE_EntranceState { No = 2, Name = "Main door", DoorState = APE_eEntranceState.ENTRANCE_STATE_OPEN, OperationState = APE_eEntranceState.ENTRANCE_STATE_OK });
        // Both pushes run before the asserts, since the handlers only record what arrived.
        APEServer.PushConfigurationChange();
        Assert.Equal(2, state.No);
        Assert.Equal("Main door", state.Name);
        Assert.Equal(APE_eEntranceState.ENTRANCE_STATE_OPEN, state.DoorState);
        Assert.Equal(APE_eEntranceState.ENTRANCE_STATE_OK, state.OperationState);
        Assert.True(configurationChanged);
    }
}
