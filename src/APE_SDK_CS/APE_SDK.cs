/*
 * Managed wrapper around a native interface that handles persons, entrances and events. The
 * APE_SDK constructor obtains the native interface pointer and then registers four managed
 * callbacks, whose function pointers native code calls for events, entrance state changes,
 * configuration changes and person changes. Each callback copies the native struct into a managed
 * class and raises the matching public .NET event through its raise_ method. The other types are
 * plain data carriers and enums; APE_ERR_TXT.msg holds one text per APE_SDK_CS_ReturnValue code,
 * in value order. Every native call shares m_pAPEBaseInterface, so it must be set before
 * Initialize runs, and the callback delegates are kept in fields so they stay alive after
 * registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Ixdalin.APE.SDK
{
    /// <summary>
    /// Result codes run without gaps from 0 to 35, and each value is also the index of its text in
    /// APE_ERR_TXT.msg, so a new code needs a matching text appended there at the same position.
    /// </summary>
    public enum APE_SDK_CS_ReturnValue : int
    {
        FAIL = 0,
        SUCCESS = 1,
        CANNOT_DELETE_CURRENT_USER = 2,
        /// <summary>
        /// Not authorized
        /// </summary>
        NOT_AUTHORISED = 3,
        READING_CONFIG_FAIL = 4,
        READING_CUSTOMDATA_FAIL_CHECK_SERVER_USERRIGHTS = 5,
        DB_INITIALIZE_FAIL = 6,
        OPENING_DB_FAIL = 7,
        OPENING_TABLE_FAIL = 8,
        LICENSE_TAMPERED = 9,
        ERROR_GET_PERSONS_USERRIGHTS = 10,
        ERROR_GET_CONFIGURATIONDATA = 11,
        ERROR_READ_AREAS = 12,
        ERROR_READ_ALL_PERSONS = 13,
        ERROR_SYSTEMNUMBER_TABLE = 14,
        MAX_PERSONS_COUNT_EXCEEDED = 15,
        ERROR__GET_PERSONID = 16,
        INVALID_CUSTOMERCODE = 17,
        INVALID_COUNTRYCODE = 18,
        INVALID_CARDCODE = 19,
        INVALID_CARDVERSION = 20,
        DUPLICATE_CARDCODE_OWN = 21,
        DUPLICATE_CARDCODE_OTHER_PERSON = 22,
        DUPLICATE_CARDNUMBER_OTHER_PERSON = 23,
        DUPLICATE_CARDNUMBER_OWN = 24,
        GET_NEW_CARDNUMBER_FAILED = 25,
        INVALID_PERSONGROUP = 26,
        LOG_FILE_READ_ERROR = 27,
        SDK_LICENSE_NOT_ACTIVATED = 28,
        CANNOT_DELETE_ADMIN_USER = 29,
        DEMO_LICENSE_EXPIRED = 30,
        /// <summary>
        /// Codeno/Cardno combination error.
        /// </summary>
        CODENO_CARDNO_ERROR = 31,
        /// <summary>
        /// Login rejected : too many clients
        /// </summary>
        LOGIN_REJECTED_TOO_MANY_CLIENTS = 32,
        /// <summary>
        /// Login rejected : required version does not match to server
        /// </summary>
        LOGIN_REJECTED_VERSION = 33,
        LICENSE_GENERAL_ERROR = 34,
        LICENSE_DETAIL_ERROR = 35
    };



    // State of entrance
    public enum APE_eEntranceState
    {
        /// <summary>
        /// Defect
        /// </summary>
        ENTRANCE_STATE_DEFECT = 0,
        /// <summary>
        /// Unknown state
        /// </summary>
        ENTRANCE_STATE_UNKNOWN = 1,
        /// <summary>
        /// Entrance in normal condition
        /// </summary>
        ENTRANCE_STATE_OK = 2,
        /// <summary>
        /// Entrance is opened
        /// </summary>
        ENTRANCE_STATE_OPEN = 3,
        /// <summary>
        /// Entrance is unlocked, but contact is closed
        /// </summary>
        ENTRANCE_STATE_BREAK = 4,
        /// <summary>
        /// Entrance is unlocked, but contact is soon opened
        /// </summary>
        ENTRANCE_STATE_OPEN_TIMEOUT = 5,
        /// <summary>
        /// Entrance is unlocked permanently
        /// </summary>
        ENTRANCE_STATE_OPEN_PERMANENT = 6,
        /// <summary>
        /// Entrance is locked permanently
        /// </summary>
        ENTRANCE_STATE_LOCK_PERMANENT = 7
    };



    // ChangeStateInfo
    public class APE_PersonChange
    {
        /// <summary>Change action</summary>
        public APE_ePersonAction Action;
        /// <summary>
        /// Id of the affected person; OnPersonChange fills this and Action from the native record.
        /// </summary>
        public int PersonID;
        /// <summary>
        /// OnPersonChange copies only Action and PersonID, so this field stays null there.
        /// </summary>
        public APE_Person apePerson;
    };



    /// <summary>
    /// Parameter to callback APC_PersonChange
    /// </summary>
    public enum APE_ePersonAction
    {
        /// <summary>
        /// Person access on door
        /// </summary>
        PERSON_TA_EVENT = 0,
        /// <summary>
        /// Valid from / until was changed
        /// </summary>
        PERSON_VALID_CHANGED = 1,
        /// <summary>
        /// Person data was changed
        /// </summary>
        PERSON_DATA_CHANGED = 2,
        /// <summary>
        /// Person has been deleted
        /// </summary>
        PERSON_DELETED = 3
    };



    // Person group
    public class APE_PersonGroup
    {
        public int PersonGroupID;
        public int Active;
        public String PersonGroupName;
        public String PersonGroupDescription;
    };



    /// <summary>
    /// Managed person record with card fields in three numbered slots (CardNo, CodeNo, CardVersion,
    /// CustomerCode, CountryCode and CodeNoVersion, each 1 to 3); fields the constructor does not
    /// list keep their type defaults.
    /// </summary>
    public class APE_Person
    {
        public int PersonID;
        public int PersNo;
        public int Status;
        public int bPictureChanged;
        public int PersonalGroup;
        public string LastName;
        public string FirstName;
        public string Title;
        public string DisplayName;
        public string Name;
        public string Company;
        public string HandyNo;
        public int AreaId;
        public string DateOfBirth;
        public string Pin;
        public string CardValidFrom;
        public string CardValidUntil;
        public string TextComing;
        public string TextLeaving;
        public string PictureFullFileName;
        public string PictureFileName;
        public string PictureLocalFullFileName;
        public int bLocalPictureAvailable;
        public string Remarks;
        public string Memo;

        public int CardNo1;
        public int CardNo2;
        public int CardNo3;
        public string CodeNo1;
        public string CodeNo2;
        public string CodeNo3;
        public int CardVersion1;
        public int CardVersion2;
        public int CardVersion3;
        public int CustomerCode1;
        public int CustomerCode2;
        public int CustomerCode3;
        public int CountryCode1;
        public int CountryCode2;
        public int CountryCode3;
        public int CodeNoVersion1;
        public int CodeNoVersion2;
        public int CodeNoVersion3;

        public bool m_feature1;
        public bool m_feature2;
        public bool m_feature3;
        public bool m_feature4;
        /// <summary>
        /// Plain id lists, separate from the detailed AuthorizationList and AuthorizationGroupList
        /// below; the constructor does not create these two, so they start null.
        /// </summary>
        public List<int> AssignedAuthorizationList;
        public List<int> AssignedAuthGroupList;

        public List<APE_AssignedAuthorization> AuthorizationList;
        public List<APE_AssignedAuthorizationGroup> AuthorizationGroupList;

        /// <summary>
        /// Sets most strings to empty so callers can read them without null checks; Name,
        /// DisplayName and PictureFullFileName are not touched and stay null.
        /// </summary>
        public APE_Person()
        {
            bPictureChanged = 0; 
            Title = ""; 
            LastName = ""; 
            FirstName = ""; 
            Company = "";
            DateOfBirth = "";  
            HandyNo = ""; 
            PictureFileName = ""; 
            Pin = ""; 
            TextComing = ""; 
            TextLeaving = ""; 
            Memo = ""; 
            Remarks = ""; 
            PictureLocalFullFileName = ""; 
            bLocalPictureAvailable = 0; 
            Status = 0; 
            CardValidFrom = ""; 
            CardValidUntil = ""; 
            CodeNo1 = ""; 
            CodeNo2 = ""; 
            CodeNo3 = "";
            // Both detailed lists start empty rather than null, so callers can Add to them without
            // checking.
            AuthorizationList = new List<APE_AssignedAuthorization>();
            AuthorizationGroupList = new List<APE_AssignedAuthorizationGroup>();
        }
    }

    /// <summary>
    /// One authorization assignment with its own validity window; the constructor gives number 0
    /// and empty date strings, so an unset entry reads as blank, not null.
    /// </summary>
    public class APE_AssignedAuthorization
    {
        public int AuthNo;
        public string ValidFrom;
        public string ValidTo;
        public APE_AssignedAuthorization()
        {
            AuthNo = 0;
            ValidFrom = "";
            ValidTo = "";
        }
    }

    /// <summary>
    /// Group counterpart of APE_AssignedAuthorization, with the same blank defaults from its
    /// constructor.
    /// </summary>
    public class APE_AssignedAuthorizationGroup
    {
        public int GroupNo;
        public string ValidFrom;
        public string ValidTo;
        public APE_AssignedAuthorizationGroup()
        {
            GroupNo = 0;
            ValidFrom = "";
            ValidTo = "";
        }
    }



    /// <summary>
    /// Unlike the assigned variants, this class has no constructor, so its strings start null.
    /// </summary>
    public class APE_Authorization
    {
        public int AuthNo;
        public string ValidFrom;
        public string ValidTo;
        public string AuthName;
    };

    /// <summary>
    /// Same shape as APE_Authorization but keyed by GroupNo; its strings also start null.
    /// </summary>
    public class APE_AuthGroup
    {
        public int GroupNo;
        public string ValidFrom;
        public string ValidTo;
        public string AuthName;
    };



    public class APE_Entrance
    {
        // Sequential number of entrance
        public int No;
        // Name of entrance
        public String Name;
    };


    /// <summary>
    /// Entrance snapshot built by OnEntranceState; both state fields use APE_eEntranceState, one
    /// for the lock and one for the operation.
    /// </summary>
    public class APE_EntranceState
    {
        // Sequential number of entrance
        public int No;
        // Name of entrance
        public String Name;
        /// <summary>
        /// Status of lock
        /// </summary>
        public APE_eEntranceState DoorState;
        /// <summary>
        /// Status of AC operation
        /// </summary>
        public APE_eEntranceState OperationState;
    };


    public class APE_Message
    {
        // sequential number of event message
        public int No;
        // Name of event message
        public String Name;
    };


    /// <summary>
    /// msg is indexed by the int value of APE_SDK_CS_ReturnValue: for example,
    /// (int)INVALID_CARDCODE is 19 and msg[19] is "Invalid card code."; any value outside 0 to 35
    /// throws IndexOutOfRangeException.
    /// </summary>
    public class APE_ERR_TXT
    {
        /// <summary>
        /// Error message string index
        /// </summary>
        public static string[] msg = {
            "Operation failed.",
            "Operation succeeded.",
            "Cannot delete current user.",
            "Not authorized",
            "Reading configuration file failed.",
            "Reading customdata file failed. Check user rights on server.",
            "Database initialization failed.",
            "Database open failure.",
            "Database table open failure",
            "License was tampered.",
            "Error getting user rights.",
            "Error getting configuration data.",
            "Error reading Areas.",
            "Error reading all persons.",
            "Error reading SYSNO table.",
            "Maximum number of persons exceeded. Please contact your vendor.",
            "Error getting new person id form database table SYSNO!",
            "Invalid customer code.",
            "Invalid country code.",
            "Invalid card code.",
            "Invalid card version",
            "Error : duplicate own card code.",
            "Error : duplicate card code.(Other person with same card code)",
            "Error : duplicate card number.(Other person with same card number)",
            "Error : duplicate own card number.",
            "Get new card number failed.",
            "Invalid person group.",
            "Log file read error.",
            "SDK license not activated.",
            "Cannot delete ADMIN user.",
            "Demo license expired.",
            "Codeno/Cardno combination error.",
            "Login rejected : too many clients.",
            "Login rejected : required version does not match to server.",
            "License general error.",
            "License details error."
        };
    };



    /// <summary>
    /// Managed copy of one native event record, filled field by field in OnEvent; PersonID, CardNo
    /// and PersonNo are text on the native side and stay strings here.
    /// </summary>
    public class APE_Event
    {
        public int LacNo;
        public int GID;
        public int DID;
        public int DoorNo;
        public int DestNo;
        public int AuthNo;
        public string Date;
        public int MsgNo;
        public string CodeData;
        public int CountryCode;
        public int CustomerCode;
        public int CodeNoVersion;
        public string CodeNo;
        public string ExtraData;
        public string Device;
        public string Reader;
        public string RCP;
        public int Cat;
        public string MessageText;
        public string PersonID;
        public string CardNo;
        public string PersonNo;
        public string LastName;
        public string FirstName;
        public string Company;
        public string MessageType;
        public string AdditionalInfo;
        public string DateLAC;
        public int AlarmCam;
        public int CamImage;

        public APE_Event() { }
    };

    // Event filter
    public class APE_EventFilter
    {
        // Last name search
        public string LastName;
        // Company search
	    public string Company;
        // List of desired events for search
        public string Messages;
        // List of entrances
        public string Entrances;
        // Card number search
        public string CardNo;
        // Start date
        public string FromDate;
        // End date
        public string ToDate;
        // Start time
        public string FromTime;
        // End time
        public string ToTime;
    };



    // Event Args for Event Callback function
    public class APEEventArgs : EventArgs
    {
        public APE_Event evt;
    };

    // Event Args for EntranceChange Callback function
    public class APEEntranceStateArgs : EventArgs
    {
        public APE_EntranceState est;
    };

    // Event Args for PersonChange Callback function
    public class APEPersonChangeArgs : EventArgs
    {
        public APE_PersonChange apePersonChange;
    };



    public unsafe partial class APE_SDK : IDisposable
    {
        /// <summary>
        /// Public handler types for the four .NET events; each receives the SDK instance as sender.
        /// </summary>
        public delegate void GetEventHandler(object sender, APEEventArgs e);
        public delegate void GetEntranceStateHandler(object sender, APEEntranceStateArgs e);
        public delegate void GetConfigurationChangeHandler(object sender, EventArgs e);
        public delegate void GetPersonChangeHandler(object sender, APEPersonChangeArgs e);

        /// <summary>
        /// Private delegate types whose signatures match the native callbacks: the person-change
        /// callback gets a pointer, the event and entrance callbacks get their struct by value, and
        /// the configuration callback takes no argument.
        /// </summary>
        private unsafe delegate void PersonChangeHandler(AC_PersonChange* arg); 
        private delegate void EventHandler(AC_Event arg);
        private delegate void EntranceStateHandler(AC_EntranceState arg);
        private delegate void ConfigurationChangeHandler();

        /// <summary>
        /// Reads a null-terminated UTF-16 string stored at the very start of the native interface
        /// object; new string(char*) copies up to the first zero char.
        /// </summary>
        public string GetExpectedVersion()
        {
            return new string((char*)m_pAPEBaseInterface);
        }

        /// <summary>
        /// Casting to byte* makes the offset count bytes, not chars, so 200 bytes starts the read
        /// 100 UTF-16 chars past the start of the object.
        /// </summary>
        public string GetServerVersion()
        {
            return new string((char*)((byte*)m_pAPEBaseInterface + OFFSET_TO_GET_EMBEDDED_SERVERVERSION));
        }

        /// <summary>
        /// Writes a warning entry with event id 100 to the Windows event log. The caller's method
        /// name becomes the event source, which is registered on first use under a log named after
        /// this assembly. Both inputs are read as null-terminated 8-bit strings.
        /// </summary>
        private void RegisterEvent(sbyte* pMethod, sbyte* pMessage)
        {
            string sCallerMethodName = new string(pMethod);

            string logMessage = new string(pMessage);

            string sEventLog;
            string sEventLogSource;
            sEventLog = sCallerMethodName;
            sEventLogSource = this.GetType().Assembly.GetName().Name;

            // CreateEventSource throws for a source that already exists, hence the check first.
            if (!EventLog.SourceExists(sEventLog)) EventLog.CreateEventSource(sEventLog, sEventLogSource);

            EventLog.WriteEntry(sEventLog, logMessage, EventLogEntryType.Warning, 100);
        }

        #region Initialize
        /// <summary>
        /// The native interface must exist before Initialize runs, because callback registration
        /// passes m_pAPEBaseInterface to native code.
        /// </summary>
        public APE_SDK()
        {
            m_pAPEBaseInterface = APE_SDK_native();
            Initialize();
        }

        private static APEBaseInterfaceCPP* APE_SDK_native()
        {
            return APENative.CreateInterface();
        }

        /// <summary>
        /// Each callback delegate is stored in a field before its function pointer is taken:
        /// GetFunctionPointerForDelegate does not keep the delegate alive, and a collected delegate
        /// would leave native code calling a dead thunk.
        /// </summary>
        private void Initialize()
        {
            m_Event = new EventHandler(OnEvent);
            m_EntranceState = new EntranceStateHandler(OnEntranceState);
            m_ConfigurationChange = new ConfigurationChangeHandler(OnConfigurationChange);
            m_PersonChange = new PersonChangeHandler(OnPersonChange);
            APENative.RegisterCallbacks(m_pAPEBaseInterface,
                Marshal.GetFunctionPointerForDelegate(m_Event),
                Marshal.GetFunctionPointerForDelegate(m_EntranceState),
                Marshal.GetFunctionPointerForDelegate(m_ConfigurationChange),
                Marshal.GetFunctionPointerForDelegate(m_PersonChange));
        }
        #endregion Initialize


        #region native callbacks
        /// <summary>
        /// Copies every numeric field and turns each text field into a managed string, so
        /// subscribers get data that stays valid after the callback returns. ReceiveEvent is then
        /// raised synchronously, on whatever thread the native side calls from.
        /// </summary>
        private void OnEvent(AC_Event arg)
        {
            APE_Event evt = new APE_Event();
            evt.LacNo = arg.LacNo;
            evt.GID = arg.GID;
            evt.DID = arg.DID;
            evt.DoorNo = arg.DoorNo;
            evt.DestNo = arg.DestNo;
            evt.AuthNo = arg.AuthNo;
            evt.Date = new string(arg.Date);
            evt.MsgNo = arg.MsgNo;
            evt.CodeData = new string(arg.CodeData);
            evt.CountryCode = arg.CountryCode;
            evt.CustomerCode = arg.CustomerCode;
            evt.CodeNoVersion = arg.CodeNoVersion;
            evt.CodeNo = new string(arg.CodeNo);
            evt.ExtraData = new string(arg.ExtraData);
            evt.Device = new string(arg.Device);
            evt.Reader = new string(arg.Reader);
            evt.RCP = new string(arg.RCP);
            evt.Cat = arg.Cat;
            evt.MessageText = new string(arg.MessageText);
            evt.PersonID = new string(arg.PersonID);
            evt.CardNo = new string(arg.CardNo);
            evt.PersonNo = new string(arg.PersonNo);
            evt.LastName = new string(arg.LastName);
            evt.FirstName = new string(arg.FirstName);
            evt.Company = new string(arg.Company);
            evt.MessageType = new string(arg.MessageType);
            evt.AdditionalInfo = new string(arg.AdditionalInfo);
            evt.DateLAC = new string(arg.DateLAC);
            evt.AlarmCam = arg.AlarmCam;
            evt.CamImage = arg.CamImage;
            raise_ReceiveEvent(this, new APEEventArgs { evt = evt });
        }

        /// <summary>
        /// Same pattern for entrance changes: No, Name and both states are copied into an
        /// APE_EntranceState before ReceiveEntranceState is raised.
        /// </summary>
        private void OnEntranceState(AC_EntranceState arg)
        {
            APE_EntranceState est = new APE_EntranceState();
            est.No = arg.No;
            est.Name = new string(arg.Name);
            est.DoorState = arg.DoorState;
            est.OperationState = arg.OperationState;
            raise_ReceiveEntranceState(this, new APEEntranceStateArgs { est = est });
        }

        /// <summary>
        /// Configuration changes carry no data, so subscribers only learn that something changed.
        /// </summary>
        private void OnConfigurationChange()
        {
            raise_ReceiveConfigurationChange(this, EventArgs.Empty);
        }

        /// <summary>
        /// The native pointer is read only during this call and is not kept, so nothing touches it
        /// after control returns to native code.
        /// </summary>
        private void OnPersonChange(AC_PersonChange* arg)
        {
            APE_PersonChange apePersonChange = new APE_PersonChange();
            apePersonChange.Action = arg->Action;
            apePersonChange.PersonID = arg->PersonID;
            raise_ReceivePersonChange(this, new APEPersonChangeArgs { apePersonChange = apePersonChange });
        }
        #endregion native callbacks


        #region protected functions
        /// <summary>
        /// Override point for derived classes; Dispose() calls it with true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion protected functions


        #region IDisposable methods
        /// <summary>
        /// After Dispose(true), SuppressFinalize tells the runtime not to run a finalizer for this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion IDisposable methods
        #region Method

        /// <summary>
        /// Copies strFun into unmanaged memory as an ANSI string and passes that pointer, with
        /// bStart, to the native routine.
        /// </summary>
        public void ShowTime(string strFun, bool bStart)
        {
            IntPtr ptrFun = Marshal.StringToHGlobalAnsi(strFun);
            APENative.ShowTime(m_pAPEBaseInterface, (sbyte*)ptrFun.ToPointer(), bStart);
        }

        #region SDK Interface
        /// <summary>
        /// Only PersonID is read, so the rest of the object does not matter; a null ApePerson
        /// throws NullReferenceException before native code is reached.
        /// </summary>
        public int DeletePerson(APE_Person ApePerson)
        {
            return DeletePerson(ApePerson.PersonID);
        }

        /// <summary>
        /// Returns the native result unchanged as an int.
        /// </summary>
        public int DeletePerson(int PersonID)
        {
            return APENative.DeletePerson(m_pAPEBaseInterface, PersonID);
        }
        #endregion
        #endregion

        #region Event
        #region ReceiveEvent
        /// <summary>
        /// Backing delegate for ReceiveEvent; it is null while nobody subscribes.
        /// </summary>
        private GetEventHandler m_GetEvent;

        /// <summary>
        /// Custom accessors rebuild the multicast delegate with Combine or Remove. Synchronized
        /// locks the instance for each call, so two concurrent subscribes cannot lose one update.
        /// </summary>
        public virtual event GetEventHandler ReceiveEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_GetEvent = (GetEventHandler)Delegate.Combine(m_GetEvent, value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_GetEvent = (GetEventHandler)Delegate.Remove(m_GetEvent, value);
            }
        }

        /// <summary>
        /// SpecialName marks this as the event's raise method. The field is copied to a local
        /// first, so a concurrent remove that sets it to null between the check and the call cannot
        /// cause a NullReferenceException.
        /// </summary>
        [SpecialName]
        protected virtual void raise_ReceiveEvent(object sender, APEEventArgs e)
        {
            GetEventHandler getEventHandler = m_GetEvent;
            if (getEventHandler != null)
            {
                getEventHandler(sender, e);
            }
        }
        #endregion

        #region ReceiveEntranceState
        /// <summary>
        /// Backing delegate for ReceiveEntranceState, following the same add, remove and raise
        /// pattern as ReceiveEvent.
        /// </summary>
        private GetEntranceStateHandler m_GetEntranceState;

        public virtual event GetEntranceStateHandler ReceiveEntranceState
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_GetEntranceState = (GetEntranceStateHandler)Delegate.Combine(m_GetEntranceState, value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_GetEntranceState = (GetEntranceStateHandler)Delegate.Remove(m_GetEntranceState, value);
            }
        }

        /// <summary>
        /// Raised from OnEntranceState; handlers run in subscription order, and an exception from
        /// one skips the later ones.
        /// </summary>
        [SpecialName]
        protected virtual void raise_ReceiveEntranceState(object sender, APEEntranceStateArgs e)
        {
            GetEntranceStateHandler getEntranceStateHandler = m_GetEntranceState;
            if (getEntranceStateHandler != null)
            {
                getEntranceStateHandler(sender, e);
            }
        }
        #endregion


        #region ReceiveConfigurationChange
        /// <summary>
        /// Backing delegate for ReceiveConfigurationChange; it is null until the first subscriber.
        /// </summary>
        private GetConfigurationChangeHandler m_GetConfigurationChange;

        public virtual event GetConfigurationChangeHandler ReceiveConfigurationChange
        {  
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_GetConfigurationChange = (GetConfigurationChangeHandler)Delegate.Combine(m_GetConfigurationChange, value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_GetConfigurationChange = (GetConfigurationChangeHandler)Delegate.Remove(m_GetConfigurationChange, value);
            }
        }

        /// <summary>
        /// Raised from OnConfigurationChange, always with EventArgs.Empty.
        /// </summary>
        [SpecialName]
        protected virtual void raise_ReceiveConfigurationChange(object sender, EventArgs e)
        {
            GetConfigurationChangeHandler getConfigurationChangeHandler = m_GetConfigurationChange;
            if (getConfigurationChangeHandler != null)
            {
                getConfigurationChangeHandler(sender, e);
            }
        }
        #endregion


        #region ReceivePersonChange
        /// <summary>
        /// Backing delegate for ReceivePersonChange; it is null until the first subscriber.
        /// </summary>
        private GetPersonChangeHandler m_GetPersonChange;

        public virtual event GetPersonChangeHandler ReceivePersonChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_GetPersonChange = (GetPersonChangeHandler)Delegate.Combine(m_GetPersonChange, value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_GetPersonChange = (GetPersonChangeHandler)Delegate.Remove(m_GetPersonChange, value);
            }
        }

        /// <summary>
        /// All handlers share one APEPersonChangeArgs instance, so a change one handler makes to it
        /// is seen by the next.
        /// </summary>
        [SpecialName]
        protected virtual void raise_ReceivePersonChange(object sender, APEPersonChangeArgs e)
        {
            GetPersonChangeHandler getPersonChangeHandler = m_GetPersonChange;
            if (getPersonChangeHandler != null)
            {
                getPersonChangeHandler(sender, e);
            }
        }
        #endregion
        #endregion

        #region Variable
        /// <summary>
        /// Byte offset of the embedded server version string inside the native interface object.
        /// </summary>
        private const int OFFSET_TO_GET_EMBEDDED_SERVERVERSION = 200;
        /// <summary>
        /// Shared by every native call in this class; it is null until the constructor sets it.
        /// </summary>
        private unsafe APEBaseInterfaceCPP* m_pAPEBaseInterface = null;
        private string m_Username = null;
        private string m_Password = null;
        /// <summary>
        /// These four fields only keep the callback delegates reachable for the life of this
        /// object; native code holds just their function pointers.
        /// </summary>
        private EntranceStateHandler m_EntranceState;
        private ConfigurationChangeHandler m_ConfigurationChange;
        private PersonChangeHandler m_PersonChange;
        private EventHandler m_Event;
        #endregion
    }
}
