/*
 * Holds the enumerations used by the 2016 handler types: start, continue and stop flags, list
 * element data types, list identifiers, list update kinds, a success or failure status and numeric
 * message type codes. Most members have explicit values, so their numbers, not their declaration
 * order, carry meaning. IFuriousReceipt exposes MessageStatus and IFuriousRequest exposes
 * MessageTypes.
 */
#pragma warning disable 1591

using System;

namespace DalleVik.Portable.Ivi.Dortabex.V2016
{
    public enum FuriousStartStop
    {
        Start = 0, Continue = 1, Stop = 2

    }

    public enum ListDataType
    {
        /// <summary>
        /// Invalid is -1, outside the 0 to 6 range of the real types, so it cannot match one of
        /// them.
        /// </summary>
        Invalid = -1,
        Integer32 = 0,
        Float = 1,
        Double = 2,
        Bool = 3,
        Integer16 = 4,
        Integer8 = 5,
        CharArray = 6,
    }

    /*
    * These are the list manager types supported. 
    * For user generated lists, the lists MUST be defined in the range USER_CUSTOM_LIST_0 to USER_CUSTOM_LIST_9.
    * Map tracks need to be sent on the different track types
    *
    */
    public enum ListManagerType
    {
        None = 0,
        MapsTrackInfo = 5,
        WayPoints = 18,
        BuddyList = 23,

        MapTrack0 = 200,
        MapTrack1 = 201,
        MapTrack2 = 202,
        MapTrack3 = 203,
        MapTrack4 = 204,
        MapTrack5 = 205,
        MapTrack6 = 206,
        MapTrack7 = 207,
        MapTrack8 = 208,
        MapTrack9 = 209,
        MapTrack10 = 210,
        MapTrack11 = 211,
        MapTrack12 = 212,
        MapTrack13 = 213,
        MapTrack14 = 214,
        MapTrack15 = 215,
        MapTrack16 = 216,
        MapTrack17 = 217,
        MapTrack18 = 218,
        MapTrack19 = 219,
        /// <summary>
        /// MapTrackLast is 220, one past MapTrack19 at 219, so ids 200 to 220 give 21 track values.
        /// </summary>
        MapTrackLast = 220,

        CustomList0 = 1000,
        CustomList1 = 1001,
        CustomList2 = 1002,
        CustomList3 = 1003,
        CustomList4 = 1004,
        CustomList5 = 1005,
        CustomList6 = 1006,
        CustomList7 = 1007,
        CustomList8 = 1008,
        CustomList9 = 1009,
    }

    public enum ListUpdateType
    {
        /// <summary>
        /// Values are implicit here, Insert 0, Update 1, Delete 2 and Replace 3, so adding a member
        /// in the middle renumbers those after it.
        /// </summary>
        Insert, Update, Delete, Replace
    }

    public enum MessageStatus
    {
        /// <summary>
        /// Failure is 0, so a MessageStatus left unassigned defaults to Failure.
        /// </summary>
        Failure = 0, Success = 1
    }

    public enum MessageTypes
    {
        NoMessage = 0,
        /// <summary>
        /// Each receipt code is its request code plus one; for example, GetVariableMessage 5 pairs
        /// with GetVariableMessageReceipt 6.
        /// </summary>
        GetDeviceInfoMessage = 1,
        GetDeviceInfoMessageReceipt = 2,
        GetListInfoMessage = 3,
        GetListInfoMessageReceipt = 4,
        GetVariableMessage = 5,
        GetVariableMessageReceipt = 6,
        SetVariableMessage = 7,
        SetVariableMessageReceipt = 8,
        GetListDataMessage = 9,
        GetListDataMessageReceipt = 10,
        SetListDataMessage = 11,
        SetListDataMessageReceipt = 12,
        GetStringMessage = 13,
        GetStringMessageReceipt = 14,
        SetStringMessage = 15,
        SetStringMessageReceipt = 16,
        SendEventMessage = 17,
        SendEventMessageReceipt = 18,
        PowerVisionLoadFile = 65534,
        PowerVisionLoadFileReceipt = 65535,
    }


}
