/*
 * Holds the player's progress in one lazily created shared object. Levels, stars, scores, energy,
 * boosters and coins all live as named integer resources in one inventory, while the timestamps
 * and audio flags are separate fields. Many mutators raise onPlayerChanged for listeners such as
 * HUD and audio scripts, and the energy, coin and consumable ones also persist through the shared
 * game data saver. Energy and the first consumable recharge on timers measured with UnbiasedTime,
 * by comparing now with a stored last-update time in the refresh and countdown methods.
 */
using System;
using UnityEngine;
using BFObjectExtensions;

[Serializable]
public class BFPlayer : IJSONSerializable
{
	#region Private Members
	/// <summary>
	/// These are resource keys inside the inventory. The per-level keys get the level number
	/// appended, e.g. PROPERTY_LEVEL_STARS + 3 becomes "PROPERTY_LEVEL_STARS3".
	/// </summary>
	const string PROPERTY_CURRENT_LEVEL = "PROPERTY_CURRENT_LEVEL";
	const string PROPERTY_INVENTORY = "PROPERTY_INVENTORY";
	const string PROPERTY_CURRENCY_COINS = "PROPERTY_CURRENCY_COINS";
	const string PROPERTY_LEVEL_STARS = "PROPERTY_LEVEL_STARS";
	const string PROPERTY_LEVEL_SCORE = "PROPERTY_LEVEL_SCORE";
	const string PROPERTY_LEVEL_UNLOCKED = "PROPERTY_LEVEL_UNLOCKED";
	const string PROPERTY_ENERGY = "PROPERTY_ENERGY";
	const string PROPERTY_LAST_ENERGY_UPDATE = "PROPERTY_LAST_ENERGY_UPDATE";
	const string PROPERTY_TOP_LEVEL = "PROPERTY_TOP_LEVEL";
	const string PROPERTY_CONSUMABLE1_UPDATE = "PROPERTY_CONSUMABLE1_UPDATE"; 
	const string PROPERTY_CONSUMABLE2_UPDATE = "PROPERTY_CONSUMABLE2_UPDATE";

	const string PROPERTY_LEVEL_RETRIES = "PROPERTY_LEVEL_RETRIES";

	const string PROPERTY_CLEAR_COLOR = "PROPERTY_CLEAR_COLOR";
	const string PROPERTY_CLEAR_NINE = "PROPERTY_CLEAR_NINE";
	const string PROPERTY_CLEAR_ONE = "PROPERTY_CLEAR_ONE";
	const string PROPERTY_CLEAR_ROWS = "PROPERTY_CLEAR_ROWS";
	const string PROPERTY_MORE_MOVES = "PROPERTY_MORE_MOVES";
	const string PROPERTY_SCRAMBLE = "PROPERTY_SCRAMBLE";

	const string PROPERTY_SOUNDS_ENABLED = "PROPERTY_SOUNDS_ENABLED";
	const string PROPERTY_MUSIC_ENABLED = "PROPERTY_MUSIC_ENABLED";

	const string PROPERTY_GAMEVERSION = "PROPERTY_GAMEVERSION";

	/// <summary>
	/// addEnergy clamps energy to 0..5, and one point is regained for each full 3600 seconds
	/// elapsed.
	/// </summary>
	public const int CONST_ENERGY_MAX = 5;
	const int CONST_ENERGY_RECHARGE_SECONDS = 3600;
	const int CONST_ENERGY_RECHARGE_VALUE = 1;

	/// <summary>
	/// The first consumable caps at 1 and refills once 28800 seconds have passed.
	/// </summary>
	const int CONST_CONSUMABLE1_MAX = 1;
	const int CONST_CONSUMABLE1_RECHARGE_SECONDS = 28800;
	const int CONST_CONSUMABLE1_RECHARGE_VALUE = 1;

	private BFInventory _inventory;
	#endregion
	#region Constructor
	public BFPlayer( )
	{
	}
	#endregion
	private static BFPlayer _SharedInstance = null;

	public static bool HasInstance {
		get {
			return ( _SharedInstance != null );
		}
	}

    /// <summary>
    /// The field is set before the saver is initialised, so any access to Instance during
    /// Initialize returns this object instead of creating another.
    /// </summary>
    public static BFPlayer Instance
    {
        get
        {
            if( _SharedInstance == null )
            {
                _SharedInstance = new BFPlayer();
	            BFSingleton<PZGameDataSaver>.Instance.Initialize();
            }
            return _SharedInstance;
        }
    }
	#region Public Methods
	/// <summary>
	/// The inventory must be created first because unlockLevel, currentLevel, the effect counts and
	/// energy all write into it. New players start at level 1 with 75 coins and full energy.
	/// </summary>
	public void LoadDefaultData( )
	{
		GameVersion = new CurrentBundleVersion().version;

		lastEnergyUpdate = DateTime.MinValue;
		lastConsumable1Update = DateTime.MinValue;
		
		inventory = new BFInventory( );
		unlockLevel( 1 );
		currentLevel = 1;
		BFCloud.SharedInstance.setAskUserEnabled( true );
		BFCloud.SharedInstance.setAutosaveEnabled( true );

		clearColorEffectCount = 0;
		clearNineEffectCount = 0;
		clearOneEffectCount = 0;
		clearRowsEffectCount = 0;
		moreMovesEffectCount = 0;
		scrambleEffectCount = 0;

		inventory.AddCoins( 75 );

		energy=CONST_ENERGY_MAX;
	}
	
	public void LoadDefaultDataForNewFields( )
	{
	}

	/// <summary>
	/// Only the inventory, both timestamps as ticks, the audio flags and the version are written;
	/// level progress, energy and boosters travel inside the inventory.
	/// </summary>
	public string SerializeToJSON( )
	{
		var json = new JSON();
		json[ PROPERTY_INVENTORY ] = inventory;
		var time = lastEnergyUpdate.Ticks;
		json[ PROPERTY_LAST_ENERGY_UPDATE ] = time;         
		time = lastConsumable1Update.Ticks;
		json[ PROPERTY_CONSUMABLE1_UPDATE ] = time;

		json[ PROPERTY_SOUNDS_ENABLED ] = soundsEnabled;
		json[ PROPERTY_MUSIC_ENABLED ] = musicEnabled;

		json[ PROPERTY_GAMEVERSION ] = GameVersion;

		return json.serialized;
	}

	/// <summary>
	/// Reverses SerializeToJSON key for key. Assigning the audio flags fires their change events.
	/// </summary>
	public void DeserializeFromJSON( string jsonString )
	{
		var json = new JSON(jsonString);
		
		inventory = (BFInventory) json.ToJSON( PROPERTY_INVENTORY );
		var time = json.ToLong( PROPERTY_LAST_ENERGY_UPDATE );
		lastEnergyUpdate = new DateTime(time);

		time = json.ToLong( PROPERTY_CONSUMABLE1_UPDATE );
		lastConsumable1Update = new DateTime(time);

		soundsEnabled = json.ToBoolean( PROPERTY_SOUNDS_ENABLED );
		musicEnabled = json.ToBoolean( PROPERTY_MUSIC_ENABLED );
		GameVersion = json.ToString( PROPERTY_GAMEVERSION );
		
	}
	
	/// <summary>
	/// Copies the same fields as serialization except GameVersion, then raises onPlayerChanged
	/// once; the audio setters also raise their own events.
	/// </summary>
	public void CopyInformationFrom( BFPlayer otherInstance )
	{
		inventory = otherInstance.inventory;
		lastEnergyUpdate = otherInstance.lastEnergyUpdate;
		lastConsumable1Update = otherInstance.lastConsumable1Update;
		soundsEnabled = otherInstance.soundsEnabled;
		musicEnabled = otherInstance.musicEnabled;
		change( );
	}
	
	public override string ToString( )
	{
		return "BFPlayer:(json print) [ " + SerializeToJSON( ) + "]";
	}
	
	public override bool Equals( object obj )
	{
		if( obj == null )
		{
			return false;
		}
		
		BFPlayer player = obj as BFPlayer;
		
		if( player == null )
		{
			return false;
		}
		
		return player.inventory.Equals( this.inventory );
	}
	
	/// <summary>
	/// With inventory hash h this gives 13 * 7 + h = 91 + h, then both timestamp hashes are added.
	/// </summary>
	public override int GetHashCode( )
	{
		int hashAccum = 13;
		
		hashAccum =	hashAccum * 7 + inventory.GetHashCode( );
		hashAccum =	hashAccum + lastEnergyUpdate.GetHashCode( );
		hashAccum =	hashAccum + lastConsumable1Update.GetHashCode( );
		
		return hashAccum;
	}
    #endregion	
	#region Properties

    /// <summary>
    /// onPlayerChanged covers inventory-backed data. Music and sound have their own events, so
    /// audio components react only to those.
    /// </summary>
    public event Action onPlayerChanged;
    public event Action onMusicChanged;
    public event Action onSoundChanged;

	private bool _soundsEnabled = true;
	public bool soundsEnabled {
		get {
			return _soundsEnabled;
		}
		
		// Raises the event on every assignment, even when the value is unchanged.
		set {
			_soundsEnabled = value;
            this.Changed( onSoundChanged );
		}
	}

	
	private bool _musicEnabled = true;
	public bool musicEnabled {
		get {
			return _musicEnabled;
		}
		
		set {
			_musicEnabled = value;
            this.Changed( onMusicChanged );
		}
	}
	
	public DateTime lastEnergyUpdate { get; set; }
	
	
	public void removeEnergy( int e )
	{
		addEnergy( -e );
	}
	
	/// <summary>
	/// Clamps to 0..CONST_ENERGY_MAX, e.g. 4 + 3 = 7 becomes 5 and 1 - 2 becomes 0, then notifies
	/// and saves. removeEnergy reuses this with a negated amount.
	/// </summary>
	public void addEnergy( int e )
	{
		var value = inventory.GetResourceValue( PROPERTY_ENERGY ) + e;
		value = System.Math.Min( value, CONST_ENERGY_MAX );
		value = System.Math.Max( value, 0 );
		inventory.SetResourceValue( PROPERTY_ENERGY, value );
		change( );
		save( );
	}

	/// <summary>
	/// Unlike addEnergy, the setter stores the value unclamped and raises no event or save.
	/// </summary>
	public int energy
	{
		get
		{
			return inventory.GetResourceValue( PROPERTY_ENERGY );
		}
		set
		{
			inventory.SetResourceValue( PROPERTY_ENERGY, value );
		}
	}
	
	/// <summary>
	/// Adds a full recharge period for each missing point beyond the next one, e.g. energy 2 with
	/// 1200 s to the next point gives 1200 + (5 - 2 - 1) * 3600 = 8400.
	/// </summary>
	public int secondsUntilEnergyIsFull( )
	{
		var seconds = secondsUntilNextEnergyRecharge( );
		
		if ( energy < CONST_ENERGY_MAX - 1 )
		{
			seconds += ( CONST_ENERGY_MAX - energy - 1 ) * CONST_ENERGY_RECHARGE_SECONDS;
		}
		
		return seconds;
	}

	public TimeSpan timeUntilNextEnergy( )
	{
		return new TimeSpan(0,0,secondsUntilNextEnergyRecharge());
	}
	

	
	public int coins
	{
		get
		{
			return inventory.GetCoins( );
		}
	}
	
	public int currentLevel
	{
		get
		{
			return inventory.GetResourceValue( PROPERTY_CURRENT_LEVEL );
		}
		// Moving to a different level resets levelRetries; setting the same level keeps the count.
		set
		{
			if( inventory.GetResourceValue( PROPERTY_CURRENT_LEVEL ) != value )
			{
				inventory.SetResourceValue( PROPERTY_CURRENT_LEVEL, value );
				levelRetries = 0;
			}
		}
	}
	
	public int topUnlockedLevel
	{
		get
		{
			return inventory.GetResourceValue( PROPERTY_TOP_LEVEL );
		}
		set
		{
			inventory.SetResourceValue( PROPERTY_TOP_LEVEL, value );
		}
	}

	public int levelRetries
	{
		get
		{
			return inventory.GetResourceValue( PROPERTY_LEVEL_RETRIES );
		}
		set
		{
			inventory.SetResourceValue( PROPERTY_LEVEL_RETRIES, value );
		}
	}

	public int clearColorEffectCount
	{
		get
		{
			return inventory.GetResourceValue( PROPERTY_CLEAR_COLOR );
		}
		set
		{
			inventory.SetResourceValue( PROPERTY_CLEAR_COLOR, value );
			change( );
		}
	}

	public int clearNineEffectCount
	{
		get
		{
			return inventory.GetResourceValue( PROPERTY_CLEAR_NINE );
		}
		set
		{
			inventory.SetResourceValue( PROPERTY_CLEAR_NINE, value );
			change( );
		}
	}

	public DateTime lastConsumable1Update { get; set; }
	
	public int clearOneEffectCount
	{
		get
		{
			return inventory.GetResourceValue( PROPERTY_CLEAR_ONE );
		}
		set
		{
			inventory.SetResourceValue( PROPERTY_CLEAR_ONE, value );
			change( );
		}
	}

	public int clearRowsEffectCount
	{
		get
		{
			return inventory.GetResourceValue( PROPERTY_CLEAR_ROWS );
		}
		set
		{
			inventory.SetResourceValue( PROPERTY_CLEAR_ROWS, value );
			change( );
		}
	}

	public int moreMovesEffectCount
	{
		get
		{
			return inventory.GetResourceValue( PROPERTY_MORE_MOVES );
		}
		set
		{
			inventory.SetResourceValue( PROPERTY_MORE_MOVES, value );
			change( );
		}
	}
	
	public int scrambleEffectCount
	{
		get
		{
			return inventory.GetResourceValue( PROPERTY_SCRAMBLE );
		}
		set
		{
			inventory.SetResourceValue( PROPERTY_SCRAMBLE, value );
			change( );
		}
	}

	/// <summary>
	/// The first consumable is stored under PROPERTY_SCRAMBLE, so it only rises from 0 to 1 and
	/// leaves any existing count untouched.
	/// </summary>
	public void addConsumable1( )
	{
		var value = inventory.GetResourceValue( PROPERTY_SCRAMBLE );
		if( value == 0 )
		{
			value++;
			value = System.Math.Min( value, CONST_CONSUMABLE1_MAX );
			value = System.Math.Max( value, 0 );
			inventory.SetResourceValue( PROPERTY_SCRAMBLE, value );
			change( );
			save( );
		}
	}
	
	/// <summary>
	/// Returns zero while at least one scramble is held; otherwise it counts down from
	/// lastConsumable1Update.
	/// </summary>
	public TimeSpan timeUntilConsumable1IsFull( )
	{
		if ( this.scrambleEffectCount >= 1 )
		{
			return new TimeSpan( 0 );
		}
		
		return new TimeSpan(0,0,secondsUntilNextConsumable1Recharge());
	}
    public BFInventory inventory
    {
        get { return _inventory; }
        set { _inventory = value; }
    }
	#endregion
	#region Private methods
	/// <summary>
	/// Returns 0 when energy is full, and a missing timestamp starts the clock now. For example,
	/// 1500 s elapsed leaves 3600 - 1500 = 2100, and past 3600 s the negative result becomes 0. A
	/// result above 3600 means the timestamp lies ahead of now, so it is reset to now and 3600 is
	/// returned.
	/// </summary>
	private int secondsUntilNextEnergyRecharge( )
	{
		if ( energy >= CONST_ENERGY_MAX )
		{
			return 0;
		}
		
		var now = UnbiasedTime.Instance.Now( );
		
		if ( lastEnergyUpdate == DateTime.MinValue ) 
		{
			lastEnergyUpdate = now;
		}
		var timeSpan = now - lastEnergyUpdate;
		var seconds = CONST_ENERGY_RECHARGE_SECONDS - ( int ) timeSpan.TotalSeconds;
		
		if ( seconds > CONST_ENERGY_RECHARGE_SECONDS )
		{
			lastEnergyUpdate = now;
		}
		
		if ( seconds > CONST_ENERGY_RECHARGE_SECONDS )
		{
			return CONST_ENERGY_RECHARGE_SECONDS;
		}
		
		return seconds >= 0 ? seconds : 0;
	}
	
	/// <summary>
	/// Same countdown as the energy one, over 28800 s, but without a full-check, so it still counts
	/// while the consumable is held.
	/// </summary>
	private int secondsUntilNextConsumable1Recharge( )
	{
		var now = UnbiasedTime.Instance.Now( );
		
		if ( lastConsumable1Update == DateTime.MinValue ) 
		{
			lastConsumable1Update = now;
		}
		var timeSpan = now - lastConsumable1Update;
		var seconds = CONST_CONSUMABLE1_RECHARGE_SECONDS - ( int ) timeSpan.TotalSeconds;
		
		if ( seconds > CONST_CONSUMABLE1_RECHARGE_SECONDS )
		{
			lastConsumable1Update = now;
		}
		
		if ( seconds > CONST_CONSUMABLE1_RECHARGE_SECONDS )
		{
			return CONST_CONSUMABLE1_RECHARGE_SECONDS;
		}
		
		return seconds >= 0 ? seconds : 0;
	}

	public void change( )
	{
		BFObjectExtensions.ObjectExtiensions.Changed( this, onPlayerChanged );
	}

	public void save( )
	{
		BFSingleton<PZGameDataSaver>.Instance.Save( );
	}

	/// <summary>
	/// spendCoins adds the negated amount, then notifies and saves like receiveCoins.
	/// </summary>
	public void spendCoins( int amount )
	{
		inventory.AddCoins( -amount );
		change( );
		save( );
	}
	
	public void receiveCoins( int amount )
	{
		inventory.AddCoins( amount );
		change( );
		save( );
	}

	public int starsForLevel( int level )
	{
		return inventory.GetResourceValue( PROPERTY_LEVEL_STARS + level );
	}

	
	/// <summary>
	/// Keeps only the best result: a star count lower than the stored one is ignored, and
	/// setScoreForLevel follows the same rule.
	/// </summary>
	public void setStarsForLevel( int level, int stars )
	{
		if ( starsForLevel( level ) < stars )
		{
			inventory.SetResourceValue( PROPERTY_LEVEL_STARS + level, stars );
		}
	}

	public int scoreForLevel( int level )
	{
		return inventory.GetResourceValue( PROPERTY_LEVEL_SCORE + level );
	}

	public void setScoreForLevel( int level, int score )
	{
		if ( scoreForLevel( level ) < score )
		{
			inventory.SetResourceValue( PROPERTY_LEVEL_SCORE + level, score );
		}
	}

	/// <summary>
	/// A level counts as unlocked only when its flag equals 1, which is the value unlockLevel
	/// writes.
	/// </summary>
	public bool hasUnlockedLevel( int level )
	{
		return inventory.GetResourceValue( PROPERTY_LEVEL_UNLOCKED + level ) == 1;
	}

	/// <summary>
	/// topUnlockedLevel only increases here, so unlocking an earlier level leaves it as is.
	/// </summary>
	public void unlockLevel( int level )
	{
		inventory.SetResourceValue( PROPERTY_LEVEL_UNLOCKED + level, 1 );
		
		if ( topUnlockedLevel < level )
		{
			topUnlockedLevel = level;
		}
	}
	
	/// <summary>
	/// A win always records at least one star, unlocks the next level, keeps the best stars and
	/// score for the current level and gives one energy point back. currentLevel itself does not
	/// advance here.
	/// </summary>
	public void winCurrentLevelWith( int stars, int score )
	{
		stars = Mathf.Max( stars, 1 );
		unlockLevel( currentLevel + 1 );
		setStarsForLevel( currentLevel, stars );
		setScoreForLevel( currentLevel, score );
		addEnergy( 1 );
		
		save( );
	}
	
	/// <summary>
	/// If energy was full, the recharge clock starts now, before the point is taken. The first
	/// refill then arrives 3600 s after this play rather than being due at once.
	/// </summary>
	public void PlayLevel( )
	{
		levelRetries++;
		
		if ( energy >= CONST_ENERGY_MAX )
		{
			lastEnergyUpdate = UnbiasedTime.Instance.Now( );
		}	    
		removeEnergy( 1 );
		PZEvent.TrackEvent( PZEvent.Map.UseEnergy );
	}

	/// <summary>
	/// A first call only records the time. Later calls add whole points, e.g. 7300 s elapsed gives
	/// floor(7300 / 3600) = 2, and the reference moves to now.
	/// </summary>
	public void refreshEnergy( )
	{
		var now = UnbiasedTime.Instance.Now( );
		
		if ( lastEnergyUpdate == DateTime.MinValue ) 
		{
			lastEnergyUpdate = now;
		}
		else
		{
			var timeSpan = ( now - lastEnergyUpdate );
			var energyToAdd = timeSpan.TotalSeconds * CONST_ENERGY_RECHARGE_VALUE / CONST_ENERGY_RECHARGE_SECONDS;
			
			if ( energyToAdd >= 1 )
			{
				int integralEnergy = ( int ) System.Math.Floor( energyToAdd );
				lastEnergyUpdate = now;
				addEnergy( integralEnergy );
			}
		}
	}
	
	/// <summary>
	/// Grants at most one consumable per call once 28800 s have passed, then moves the reference to
	/// now.
	/// </summary>
	public void refreshConsumables( )
	{
		var now = UnbiasedTime.Instance.Now( );
		
		if ( lastConsumable1Update == DateTime.MinValue ) 
		{
			lastConsumable1Update = now;
		}
		else
		{
			var timeSpan = ( now - lastConsumable1Update );
			var consumablesToAdd = timeSpan.TotalSeconds * CONST_CONSUMABLE1_RECHARGE_VALUE / CONST_CONSUMABLE1_RECHARGE_SECONDS;
			
			if ( consumablesToAdd >= 1 )
			{
				addConsumable1( );
				lastConsumable1Update = now;
			}
		}
	}

	public string GameVersion {
		get;
		set;
	}
	#endregion
}
