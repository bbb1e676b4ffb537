using System;
using Ixdalin.APE.SDK;

// Creates the SDK, prints both versions, subscribes to its events, deletes a person (known, then
// unknown) and has the stand-in server push one access event.
public static class Program
{
    public static void Main()
    {
        APE_SDK sdk = new APE_SDK();
        Console.WriteLine("SDK version {0}, server version {1}", sdk.GetExpectedVersion(), sdk.GetServerVersion());
        sdk.ReceivePersonChange += (sender, e) => Console.WriteLine("person change: {0} {1}", e.apePersonChange.Action, e.apePersonChange.PersonID);
        sdk.ReceiveEvent += (sender, e) => Console.WriteLine("access event: message {0} '{1}' at door {2}, {3} {4}", e.evt.MsgNo, e.evt.MessageText, e.evt.DoorNo, e.evt.FirstName, e.evt.LastName);

        sdk.ShowTime("DeletePerson", true);
        APEServer.AddPerson(42);
        Console.WriteLine("delete person 42: {0}", APE_ERR_TXT.msg[sdk.DeletePerson(new APE_Person { PersonID = 42 })]);
        Console.WriteLine("delete person 43: {0}", APE_ERR_TXT.msg[sdk.DeletePerson(43)]);
        sdk.ShowTime("DeletePerson", false);

        APEServer.PushEvent(new APE_Event { MsgNo = 1, MessageText = "Access granted", DoorNo = 3, FirstName = "Ada", LastName = "Lovelace" });
    }
}
