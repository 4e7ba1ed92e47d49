/*
 * Holds a mission's id, read from the JSON "_id" key, and its current value.
 */
using Newtonsoft.Json;
using UnityEngine;

public class UpdatedMission
{
    [JsonProperty(PropertyName = "_id")]
    public int Id;
    public int CurValue;
}
