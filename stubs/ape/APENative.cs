// Stand-in for the native APE SDK (APEBaseInterfaceCPP, reached through APENative) and the
// APE server that it talks to, which drives the doors. Neither can be had here. This plain
// stand-in holds only what APE_SDK calls: the interface with the SDK's and the server's version
// and the registered callbacks, timing, and a server that keeps a set of persons, deletes them and
// tells of it. APEServer's public calls play the server for tests and the example: adding a
// person, and pushing an access event, an entrance state or a configuration change. The server
// serves one client at a time, the interface created last.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Ixdalin.APE.SDK
{
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct APEBaseInterfaceCPP
    {
        public fixed char SdkVersion[100];
        public fixed char ServerVersion[100];
        public delegate* unmanaged[Cdecl]<AC_Event, void> OnEvent;
        public delegate* unmanaged[Cdecl]<AC_EntranceState, void> OnEntranceState;
        public delegate* unmanaged[Cdecl]<void> OnConfigurationChange;
        public delegate* unmanaged[Cdecl]<AC_PersonChange*, void> OnPersonChange;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct AC_Event
    {
        public int LacNo, GID, DID, DoorNo, DestNo, AuthNo, MsgNo, CountryCode, CustomerCode, CodeNoVersion, Cat, AlarmCam, CamImage;
        public char* Date, CodeData, CodeNo, ExtraData, Device, Reader, RCP, MessageText, PersonID, CardNo, PersonNo;
        public char* LastName, FirstName, Company, MessageType, AdditionalInfo, DateLAC;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct AC_EntranceState
    {
        public int No;
        public char* Name;
        public APE_eEntranceState DoorState;
        public APE_eEntranceState OperationState;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct AC_PersonChange
    {
        public APE_ePersonAction Action;
        public int PersonID;
    }

    internal static unsafe class APENative
    {
        public const string Version = "4.0.0.0";

        private static readonly Dictionary<string, Stopwatch> s_Timers = new Dictionary<string, Stopwatch>();

        internal static APEBaseInterfaceCPP* CreateInterface()
        {
            APEBaseInterfaceCPP* sdk = (APEBaseInterfaceCPP*)Marshal.AllocHGlobal(sizeof(APEBaseInterfaceCPP));
            *sdk = default(APEBaseInterfaceCPP);
            fixed (char* version = Version)
            fixed (char* serverVersion = APEServer.Version)
            {
                Buffer.MemoryCopy(version, sdk->SdkVersion, 198, Version.Length * 2);
                Buffer.MemoryCopy(serverVersion, sdk->ServerVersion, 198, APEServer.Version.Length * 2);
            }
            APEServer.Connect(sdk);
            return sdk;
        }

        internal static void RegisterCallbacks(APEBaseInterfaceCPP* sdk, IntPtr onEvent, IntPtr onEntranceState, IntPtr onConfigurationChange, IntPtr onPersonChange)
        {
            sdk->OnEvent = (delegate* unmanaged[Cdecl]<AC_Event, void>)onEvent;
            sdk->OnEntranceState = (delegate* unmanaged[Cdecl]<AC_EntranceState, void>)onEntranceState;
            sdk->OnConfigurationChange = (delegate* unmanaged[Cdecl]<void>)onConfigurationChange;
            sdk->OnPersonChange = (delegate* unmanaged[Cdecl]<AC_PersonChange*, void>)onPersonChange;
        }

        // Measures from the start call to the end call for that name, and writes the name and the time elapsed.
        internal static void ShowTime(APEBaseInterfaceCPP* sdk, sbyte* function, bool start)
        {
            string name = new string(function);
            Stopwatch timer;
            if (start)
            {
                s_Timers[name] = Stopwatch.StartNew();
            }
            else if (s_Timers.TryGetValue(name, out timer))
            {
                s_Timers.Remove(name);
                Console.WriteLine("{0}: {1} ms", name, timer.Elapsed.TotalMilliseconds);
            }
        }

        internal static int DeletePerson(APEBaseInterfaceCPP* sdk, int personId)
        {
            return APEServer.DeletePerson(personId);
        }

        internal static void CopyPerson(AC_Person* target, AC_Person* source)
        {
            Buffer.MemoryCopy(source, target, sizeof(AC_Person), sizeof(AC_Person));
        }

        internal static void InitPerson(AC_Person* person)
        {
            *person = default(AC_Person);
        }
    }

    public static unsafe class APEServer
    {
        public const string Version = "4.0.2.0";

        private static readonly HashSet<int> s_Persons = new HashSet<int>();
        private static APEBaseInterfaceCPP* s_Client;

        internal static void Connect(APEBaseInterfaceCPP* sdk)
        {
            s_Client = sdk;
        }

        public static void AddPerson(int personId)
        {
            s_Persons.Add(personId);
        }

        internal static int DeletePerson(int personId)
        {
            if (!s_Persons.Remove(personId))
            {
                return (int)APE_SDK_CS_ReturnValue.FAIL;
            }
            AC_PersonChange change = new AC_PersonChange { Action = APE_ePersonAction.PERSON_DELETED, PersonID = personId };
            if (s_Client != null && s_Client->OnPersonChange != null)
            {
                s_Client->OnPersonChange(&change);
            }
            return (int)APE_SDK_CS_ReturnValue.SUCCESS;
        }

        public static void PushEvent(APE_Event evt)
        {
            List<IntPtr> texts = new List<IntPtr>();
            if (s_Client != null && s_Client->OnEvent != null)
            {
                s_Client->OnEvent(ToNative<AC_Event>(evt, texts));
            }
            texts.ForEach(Marshal.FreeHGlobal);
        }

        public static void PushEntranceState(APE_EntranceState state)
        {
            List<IntPtr> texts = new List<IntPtr>();
            if (s_Client != null && s_Client->OnEntranceState != null)
            {
                s_Client->OnEntranceState(ToNative<AC_EntranceState>(state, texts));
            }
            texts.ForEach(Marshal.FreeHGlobal);
        }

        public static void PushConfigurationChange()
        {
            if (s_Client != null && s_Client->OnConfigurationChange != null)
            {
                s_Client->OnConfigurationChange();
            }
        }

        // The native struct T from the fields of the same name in source (integers, enums and strings);
        // its strings are UTF-16 copies, listed in texts for the caller to free.
        private static T ToNative<T>(object source, List<IntPtr> texts) where T : unmanaged
        {
            T native = default(T);
            foreach (FieldInfo field in typeof(T).GetFields())
            {
                object value = source.GetType().GetField(field.Name).GetValue(source);
                byte* at = (byte*)&native + (int)Marshal.OffsetOf(typeof(T), field.Name);
                if (field.FieldType == typeof(char*))
                {
                    IntPtr text = Marshal.StringToHGlobalUni((string)value ?? "");
                    texts.Add(text);
                    *(IntPtr*)at = text;
                }
                else
                {
                    *(int*)at = Convert.ToInt32(value);
                }
            }
            return native;
        }
    }
}
