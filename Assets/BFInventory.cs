/*
 * Keeps a count per named resource in a string-to-int dictionary and converts it to and from the
 * JSON type. Counts change through AddValueToResource, SetResourceValue and the coin shortcuts,
 * and a missing name reads as 0. For .NET binary serialization, GetObjectData writes all entries
 * as one JSON text under a single key, and the serialization constructor reads that text back
 * entry by entry. The JSON casts carry the same entries directly, with the implicit cast writing
 * each count as text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;


[Serializable]
public class BFInventory : ISerializable
{
  public const string CURRENCY_COINS		   = "CURREENCY_COINS";
  private const string PROPERTY_INVENTORY_DICTIONARY = "PROPERTY_RESOURCES_BALANCE";
  private const string JSON_REPRESENTATION           = "JSON_REPRESENTATION";
  
  /// <summary>
  /// Created lazily by the property below, so every path, including the serialization constructor,
  /// finds a dictionary rather than null.
  /// </summary>
  private Dictionary<string, int> _inventoryDictionary;
  private Dictionary<string, int> inventoryDictionary
  {
    get {
      if (_inventoryDictionary == null) {
        _inventoryDictionary = new Dictionary<string, int>();
      }
      return _inventoryDictionary;
    }
    set {
      _inventoryDictionary = value;
    }
  }
  
  /// <summary>
  /// Equal when each key of this inventory exists in obj with the same count; the loop walks only
  /// this side's keys, so {coins:5} equals {coins:5, gems:2}.
  /// </summary>
  public override bool Equals(System.Object obj)
  {
    if (obj == null)
      return false;
    
    BFInventory inv = obj as BFInventory;
    
    if ((System.Object)inv == null)
      return false;
    
    foreach (string currency in inventoryDictionary.Keys) {
      if (!inv.inventoryDictionary.ContainsKey(currency)) {
        return false;
      }
      
      if (inventoryDictionary[currency] != inv.inventoryDictionary[currency]) {
        return false;
      }
    }
    return true;
  }
  
  public override int GetHashCode()
  {
    int hash = 13;
    // The hash is 13 * 7 plus the dictionary object's own hash code.
    hash = (hash * 7) + inventoryDictionary.GetHashCode();
    return hash;
  }
  
  // Constructors
  public BFInventory() : base() {}
  
  /// <summary>
  /// Converts each element through the explicit JSON-to-BFInventory cast defined below.
  /// </summary>
  public static BFInventory[] Array(JSON[] array)
  {
    List<BFInventory> newArray = new List<BFInventory>();
    for (int i=0; i < array.Length; i++) {
      newArray.Add((BFInventory)(array[i]));
    }
    return newArray.ToArray();
  }
  
  // Constructors
  public BFInventory(SerializationInfo info, StreamingContext context)
  {
    // Reads the JSON text stored by GetObjectData and copies every field into the dictionary as an
    // int.
    string inventoryString = info.GetString(PROPERTY_INVENTORY_DICTIONARY);
    JSON tempJson = new JSON(inventoryString);
    foreach (string currencyName in tempJson.fields.Keys) {
      inventoryDictionary[currencyName] = tempJson.ToInt(currencyName);
    }
  }
  
  // Serialization (JSON)
  public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
  {
    JSON json = new JSON();
    foreach (string currencyName in inventoryDictionary.Keys) {
      json[currencyName] = inventoryDictionary[currencyName];
    }
    
    info.AddValue(PROPERTY_INVENTORY_DICTIONARY, json.serialized);
  }
    
  // Behaviours
  public void AddValueToResource(string resource, int value)
  {
    // A missing resource starts at the added value: adding 5 twice to a new key gives 5, then 10,
    // and a negative value subtracts.
    if (inventoryDictionary.ContainsKey(resource)) {
      int currentValue = inventoryDictionary[resource];
      currentValue += value;
      inventoryDictionary[resource] = currentValue;
    } else {
      inventoryDictionary[resource] = value;
    }
  }
  
  public int GetResourceValue(string currency)
  {
    int result = 0;
    // TryGetValue leaves result at 0 when the key is absent, and the method returns 0 for that
    // case either way.
    bool found = inventoryDictionary.TryGetValue(currency, out result);
    if (found) {
      return result;
    }
    return 0;
  }
  
  public void SetResourceValue(string resource, int value)
  {
    inventoryDictionary[resource] = value;
  }
  
  public void AddCoins(int coins) {
    AddValueToResource(CURRENCY_COINS, coins);
  }
  
  public int GetCoins() {
    return GetResourceValue(CURRENCY_COINS);
  }
  
	#region Casting
	public static implicit operator JSON(BFInventory value)
	{
    JSON json = new JSON();
    foreach (string entry in value.inventoryDictionary.Keys) {
      // Counts are written as decimal strings here, whereas GetObjectData writes them as numbers.
      json[entry] = "" + value.inventoryDictionary[entry];
    }
    return json;
	}
	
	public static explicit operator BFInventory(JSON value)
	{
		BFInventory inventory = new BFInventory();
    foreach (string entry in value.fields.Keys) {
      inventory.inventoryDictionary[entry] = value.ToInt(entry);
    }
    return inventory;
	}
	#endregion
		
}
