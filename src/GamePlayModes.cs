/*
 * Defines the four play modes as a data-contract enum whose members serialize by name, numbered
 * one to four.
 */
using System;

[System.Runtime.Serialization.DataContract]
public enum GamePlayModes
{
    [System.Runtime.Serialization.EnumMember]
    Single = 1,
    [System.Runtime.Serialization.EnumMember]
    Multiplayer = 2,

    [System.Runtime.Serialization.EnumMember]
    Multiplayer_Shared_Server = 3,
    [System.Runtime.Serialization.EnumMember]
    Multiplayer_Shared_Client = 4,
}
