/*
 * Tracks which achievements ("cheevies") are unlocked, plus a running distance stat, all through
 * static members backed by PlayerPrefs. Each CHEEVIE_TYPES value carries a StringValue attribute
 * that supplies its display text, read by reflection, while its enum name serves as its
 * PlayerPrefs key. Unlock state is loaded into lookupTable on the first query and kept in step by
 * setCheevieUnlocked, which also writes the key and shows a toast. The distance stat is cached in
 * memory and written to disk only when more than ten seconds have passed since its last save.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;

public class CheevieManager : MonoBehaviour
{
	/// <summary>
	/// Values run without gaps from 0 to 33, so each value's int doubles as its index in
	/// lookupTable, and numCheevies (34) covers every entry.
	/// </summary>
	public enum CHEEVIE_TYPES {
		[StringValue("Drive 1km")]
		DRIVE_1 = 0,
		[StringValue("Drive 5km")]
		DRIVE_2 = 1,
		[StringValue("Drive 50km")]
		DRIVE_3 = 2,
		[StringValue("RESERVED FOR FUTURE USE DRIVE_10000")]
		DRIVE_4 = 3,
		[StringValue("Drift 40m")]
		DRIFT_1 = 4,
		[StringValue("Drift 60m")]
		DRIFT_2 = 5,
		[StringValue("Drift 80m")]
		DRIFT_3 = 6,
		[StringValue("Drift 100m")]
		DRIFT_4 = 7,
		[StringValue("Boost 40m")]
		BOOST_1 = 8,
		[StringValue("Boost 80m")]
		BOOST_2 = 9,
		[StringValue("Boost 100m")]
		BOOST_3 = 10,
		[StringValue("RESERVED FOR FUTURE USE BOOST_120")]
		BOOST_4 = 11,
		[StringValue("Collect 10 packages")]
		COLLECT_1 = 12,
		[StringValue("Collect 20 packages")]
		COLLECT_2 = 13,
		[StringValue("Collect 50 packages")]
		COLLECT_3 = 14,
		[StringValue("Collect 100 packages")]
		COLLECT_4 = 15,
		[StringValue("Glide 25m")]
		FLY_1 = 16,
		[StringValue("Glide 40m")]
		FLY_2 = 17,
		[StringValue("RESERVED FOR FUTURE USE FLY_100")]
		FLY_3 = 18,
		[StringValue("RESERVED FOR FUTURE USE FLY_100")]
		FLY_4 = 19,
		[StringValue("Jump 20m")]
		JUMP_1 = 20,
		[StringValue("Jump 40")]
		JUMP_2 = 21,
		[StringValue("RESERVED FOR FUTURE USE JUMP_60")]
		JUMP_3 = 22,
		[StringValue("RESERVED FOR FUTURE USE JUMP_80")]
		JUMP_4 = 23,
		[StringValue("10x Vandalism Spree")]
		VANDALISM_1 = 24,
		[StringValue("15x Vandalism Spree")]
		VANDALISM_2 = 25,
		[StringValue("RESERVED FOR FUTURE USE VANDALISM_3")]
		VANDALISM_3 = 26,
		[StringValue("RESERVED FOR FUTURE USE VANDALISM_4")]
		VANDALISM_4 = 27,
		[StringValue("Get 10m Big Air")]
		BIGAIR_1 = 28,
		[StringValue("Get 20m Big Air")]
		BIGAIR_2 = 29,
		[StringValue("RESERVED FOR FUTURE USE BIGAIR_3")]
		BIGAIR_3 = 30,
		[StringValue("RESERVED FOR FUTURE USE BIGAIR_4")]
		BIGAIR_4 = 31,
		
		[StringValue("Click Here!")]
		RESERVED_UNLOCK_CAR = 32,
		[StringValue("Click Here!")]
		RESERVED_UNLOCK_BIKE = 33,
	}

	public class StringValue : System.Attribute
	{
		private readonly string _value;
		
		public StringValue(string value)
		{
			_value = value;
		}

		public string Value
		{
			get { return _value; }
		}
	}

	/// <summary>
	/// Finds the enum field whose name matches the value (for example "DRIFT_2") and returns the
	/// text of its first StringValue attribute, or "Unknown" when the field has none.
	/// </summary>
	static string stringFromEnum(CHEEVIE_TYPES inValue)
	{
		string output = "Unknown";
		
		Type type = inValue.GetType();
		FieldInfo fi = type.GetField(inValue.ToString());
		StringValue[] attrs = fi.GetCustomAttributes(typeof(StringValue), false) as StringValue[];
		if (attrs.Length > 0)
			output = attrs[0].Value;
		
		return output;
	}
	
	/// <summary>
	/// One entry per CHEEVIE_TYPES value, true when unlocked; it stays null until the first
	/// isCheevieUnlocked call fills it.
	/// </summary>
	public static List<bool>	lookupTable;
	
	public static bool isCheevieUnlocked(CHEEVIE_TYPES inType)
	{
		// Generate a lookup table from PlayerPrefs
		if (lookupTable == null)
		{
			lookupTable = new List<bool>();
			
			for (int i = 0; i < numCheevies; i++)
			{
				// The key is the enum name, e.g. "BOOST_1"; any stored value above zero counts as
				// unlocked, and a missing key reads as 0.
				bool locked = (PlayerPrefs.GetInt(saveNameForCheevie(i), 0) > 0);
				lookupTable.Add(locked);
			}
		}
		
		return lookupTable[(int)inType];
	}

	public static int numCheevies
	{
		get
		{
			return System.Enum.GetValues(typeof(CHEEVIE_TYPES)).Length;
		}
	}
	
	/// <summary>
	/// Casts a raw index to the enum, e.g. 12 becomes COLLECT_1.
	/// </summary>
	public static void setCheevieUnlocked(int inType, bool showAnyway = false)
	{
		setCheevieUnlocked((CHEEVIE_TYPES)inType, showAnyway);
	}
	
	public static void setCheevieUnlocked(CHEEVIE_TYPES inType, bool showAnyway = false)
	{
		bool wasLocked = false;
		
		if (lookupTable == null)
		{
			// Bootstrapping the lookup table
			isCheevieUnlocked(inType);
		}
		
		if (lookupTable != null)
		{
			// wasLocked receives the previous entry, which is true when the cheevie was already
			// unlocked; the entry is then set to true before any PlayerPrefs write.
			wasLocked = lookupTable[(int)inType];
			lookupTable[(int)inType] = true;
		}
		
		// No need to do anything if we're already unlocked
		if (wasLocked && !showAnyway)
		{
			return;
		}
		
		// Reached for a first unlock or a forced re-show. The key is written with 1, and a toast
		// is shown only when a Toaster instance exists; PlayerPrefs.Save is not called here.
		if (!wasLocked || showAnyway)
		{
			PlayerPrefs.SetInt(saveNameForCheevie(inType), 1);
	
			if ( Toaster.Instance != null ) {
				Toaster.doToast(inType, string.Empty, string.Empty);
			}
		}
	}
	
	public static string nameForCheevie(int inType)
	{
		return nameForCheevie((CHEEVIE_TYPES)inType);
	}
	
	public static string nameForCheevie(CHEEVIE_TYPES inType)
	{
		return stringFromEnum(inType);
	}
	
	public static string saveNameForCheevie(int inType)
	{
		return saveNameForCheevie((CHEEVIE_TYPES)inType);
	}
	
	public static string saveNameForCheevie(CHEEVIE_TYPES inType)
	{
		return inType.ToString();
	}
	
	
	/// <summary>
	/// -1 marks "not loaded yet", so the getter reads PlayerPrefs once; a stored value of -1 would
	/// be reread on every get.
	/// </summary>
	static float _stat_distance = -1;
	private static int _stat_distance_save_time = 0;
	
	public static float stat_distance
	{
		get 
		{
			if (_stat_distance == -1 ) {
				_stat_distance = PlayerPrefs.GetFloat("stat_distance", 0 );
			}
			
			return _stat_distance;
		}
		
		set
		{
			_stat_distance = value;
			// Throttles disk writes: after a save at Time.time 12.7 the stored time is 12, so the
			// next save happens once Time.time passes 22. Values set in between stay only in
			// memory until a later set crosses the threshold.
			if ( Time.time > _stat_distance_save_time+10f ) {
				_stat_distance_save_time = (int)Time.time;
				PlayerPrefs.SetFloat("stat_distance",value);
				PlayerPrefs.Save();
			}
		}
	}
}
