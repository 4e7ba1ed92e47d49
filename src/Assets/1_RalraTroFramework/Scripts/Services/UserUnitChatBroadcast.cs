/*
 * Holds a user name, a user unit and a broadcast type.
 */
using System;
using UnityEngine;


public class UserUnitChatBroadcast
{
    public string UserName;
    public UserUnitData UserUnit;
    public UserUnitChatBroadcastType Type;
}
