/*
 * Holds the static state of the race in progress and the per-competitor tables that race code
 * reads. startRace resets the world, rebuilds the competitor tables and hands control to the
 * RaceHandler. raceEnded or cancelRace tear the race down and, when restarting, start lastRace
 * again. Competitor slots run from 0 to MAX_COMPETITORS-1, with slot 0 for the player, and
 * recalculatePositions turns each slot's registered distance into a 0-based position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RaceManager : MonoBehaviour
{
	public static int numUniqueLevels = 8;

	public static RaceHandler currentRace;
	public static RaceHandler lastRace;

	public static RaceManager self;
	/// <summary>
	/// The first RaceManager to wake becomes self and clears the markers and currentRace; later
	/// instances do nothing.
	/// </summary>
	void Awake()
	{
		if( self == null )
		{
			self = this;
			ClearRaceData();
		}
	}

	#region race stuff

		public const int MAX_LAPS = 3;

		public const int NUM_CHARACTERS = 8;
		public const int NUM_NONBONUS_CHARACTERS = 6;
		public const int MAX_COMPETITORS = 6;

		/// <summary>
		/// True only while a race is PLAYING and no mission-start intro is showing; midOrOutro also
		/// accepts OUTRO.
		/// </summary>
		public static bool midRace
		{
			get
			{
				return( currentRace != null && currentRace.myState == RaceHandler.RaceState.PLAYING && !Moo_MissionStart.doingIntro );
			}
		}

		public static bool midOrOutro
		{
			get
			{
				return( currentRace != null && ( currentRace.myState == RaceHandler.RaceState.PLAYING || currentRace.myState == RaceHandler.RaceState.OUTRO ) && !Moo_MissionStart.doingIntro );
			}
		}

		public static void hideOtherTriggers()
		{
			foreach( RaceHandler race in LevelManager.sortedRaces )
			{
				if( race == null ) continue;
				race.setTriggers( false, false );
			}
		}

		public void ClearRaceData()
		{
			if( MinimapManager.Instance != null )
			{
				MinimapManager.Instance.ClearAllMarkers();
			}
			currentRace = null;
		}

		/// <summary>
		/// Traffic and world objects are reset and pickups hidden before the race is set up;
		/// lastRace is kept so raceEnded can restart it later.
		/// </summary>
		public static void startRace( RaceHandler inRace )
		{
			GameManager.levelWasSelected = true;

			CObjectManager.ResetTraffic();
			CObjectManager.RestoreStuff();

			currentRace = inRace;
			lastRace = inRace;
			MissionManager.lastMission = null;

			CollectableManager.hideAllPickups();

			setPlayerCharacter( VehicleManager.selectedVehicle );

			if( MinimapManager.Instance != null )
			{
				MinimapManager.Instance.ClearAllMarkers();
			}

			if( Instructor.self != null )
			{
				Instructor.self.hidePauseMenuStuff();
			}

			if( Motorcycle_Controller.playerCar != null )
			{
				//add these statements in to keep out carry over velocity
				Motorcycle_Controller.playerCar.body.velocity = Vector3.zero;
				Motorcycle_Controller.playerCar.body.angularVelocity = Vector3.zero;
			}
			else
			{
				Debug.Log( "RaceManager: Waiting for player car to spawn..." );
			}

			currentRace.setup( false );

			Moo_MissionStart.show();

			CamSmoothFollow.doIntroOverride( currentRace.introPostarget, currentRace.introPostarget, 6f );

			currentRace.begin();

			GameManager.playerInGame = true;
			GameManager.playerInGarage = false;
		}

		public static void cancelRace( bool restarting = false )
		{
			if( currentRace != null )
			{
				raceEnded( currentRace, true, restarting );
			}
		}

		/// <summary>
		/// Works on currentRace. After the race ends it either shows the eval screen or, on
		/// restart, despawns the race. currentRace is cleared before startRace(lastRace) so the
		/// restart sets it afresh.
		/// </summary>
		public static void raceEnded( RaceHandler inRace, bool wasCancelled = false, bool restarting = false )
		{
			Debug.LogError( "Removed the CameraSwitch.Instance.gotoMenuCamera(); ! //TODO: disconnect the camera via the camera system");
			if( Motorcycle_Controller.playerCar != null )
			{
				Motorcycle_Controller.playerCar.competitor.AIOutro();
			}
			Instructor.lastTotalScore = 0;
			currentRace.end( wasCancelled );

			if( restarting == false )
			{
				Moo_Eval.show();
			}
			else
			{
				currentRace.deSpawn();
			}

			if( MinimapManager.Instance != null )
			{
				MinimapManager.Instance.ClearAllMarkers();
			}
			currentRace = null;

			if( restarting == true )
			{
				startRace( lastRace );
			}
		}
	#endregion

	#region event notification
		public static void notifyFlip()
		{
			if( currentRace != null )
			{
				currentRace.notifyFlip();
			}
		}
		public static bool notifyHit( Motorcycle_Controller ownController, Collision inCollision )
		{
			if( currentRace != null )
			{
				return( currentRace.notifyHit( ownController, inCollision ) );
			}
			return( false );
		}
		public static void notifyDamage()
		{
			if( currentRace != null )
			{
				currentRace.notifyDamage();
			}
		}
		public static void notifyBigJump()
		{
			if( currentRace != null )
			{
				currentRace.notifyBigJump();
			}
		}

	#endregion

	#region tutorial functions

		private static bool _isTutorialRace = false;
		public static bool isTutorialRace
		{
			get
			{
				return( _isTutorialRace );
			}
			set
			{
				_isTutorialRace = value;
			}
		}

		public static void clearTutorial()
		{
			isTutorialRace = true;

			doneBoostExample = false;
			doneBoostExample2 = false;
			doneDriftExample = false;
			doneDriftExample2 = false;
		}

		public static bool doingBoostExample = false;
		public static bool doneBoostExample = false;
		public static bool doingBoostExample2 = false;
		public static bool doneBoostExample2 = false;
		public static bool doingDriftExample = false;
		public static bool doneDriftExample = false;
		public static bool doingDriftExample2 = false;
		public static bool doneDriftExample2 = false;

		public static bool doingTutorialEffect
		{
			get
			{
				return( doingBoostExample || doingBoostExample2 || doingDriftExample || doingDriftExample2 );
			}
		}

	#endregion

	#region character stuff

		public static int currentPlayerCharacter
		{
			get
			{
				return( VehicleManager.selectedVehicle );
			}
		}

		public static bool initialised = false;

		public static void setPlayerCharacter( int inID )
		{
			resetVehicle();
		}

		public static void resetEverything()
		{
			_score_for_competitor.Clear();
			for( int ii=0; ii<MAX_COMPETITORS; ii++ )
			{
				_score_for_competitor.Add( 0 );
			}
		}

		/// <summary>
		/// The lists start as identity, so slot ii holds character ii, position ii and distance ii.
		/// A player character below MAX_COMPETITORS is swapped into slot 0, so a selected 3 gives
		/// [3,1,2,0,4,5]; a 6 or 7 simply overwrites slot 0. Twenty random swaps then shuffle the
		/// other slots.
		/// </summary>
		public static void resetVehicle()
		{
			_character_for_competitor.Clear();
			_position_for_competitor.Clear();
			_distance_for_competitor.Clear();

			for( int ii=0; ii<MAX_COMPETITORS; ii++ )
			{
				_character_for_competitor.Add( ii );
				_position_for_competitor.Add( ii );
				_distance_for_competitor.Add( ii );
			}

			if( currentPlayerCharacter < MAX_COMPETITORS )
			{
				swapCompetitors( currentPlayerCharacter, 0 );
			}
			else
			{
				_character_for_competitor[0] = currentPlayerCharacter;
			}
				
			randomiseNonPlayerCharacters();

			initialised = true;
		}

		private static void swapCompetitors( int a, int b )
		{
			int temp = _character_for_competitor[a];
			_character_for_competitor[a] = _character_for_competitor[b];
			_character_for_competitor[b] = temp;
		}

		private static void randomiseNonPlayerCharacters()
		{
			for( int ii=0; ii<20; ii++ )
			{
				// Maps Random.value to a slot: 0.5 gives 1+(int)2 = 3, 0.1 gives 1+(int)(-0.4) =
				// 1, and 1.0 gives 6, capped at 5.
				int a = Mathf.Min( 1 + (int)( UnityEngine.Random.value * MAX_COMPETITORS - 1f ), MAX_COMPETITORS - 1 );
				int b = Mathf.Min( 1 + (int)( UnityEngine.Random.value * MAX_COMPETITORS - 1f ), MAX_COMPETITORS - 1 );

				swapCompetitors( a, b );
			}
		}

		public static void dumpCompetitors()
		{
			for( int ii=0; ii<MAX_COMPETITORS; ii++ )
			{
				Debug.Log( "player " + ii + " is using character " + getCharacterForCompetitor( ii ) );
			}
			for( int ii=0; ii<NUM_CHARACTERS; ii++ )
			{
				Debug.Log( "character " + ii + " is being played by competitor " + getCompetitorForCharacter( ii ) );
			}
		}

		public static int getCharacterForCompetitor( int inCompetitor )
		{
			// The index wraps modulo MAX_COMPETITORS, so competitor 7 reads slot 1. A slot holding
			// the player's character reports the next character instead: with selected vehicle 3
			// it returns 4, and with 5 it wraps to 0.
			int character = _character_for_competitor[inCompetitor % MAX_COMPETITORS];

			if( character == currentPlayerCharacter )
			{
				character = (character + 1) % MAX_COMPETITORS;
			}
			
			return( character );
		}

		/// <summary>
		/// Returns the last slot holding inCharacter, or -1 if none holds it; a second match is
		/// logged as a duplicate before it replaces the first.
		/// </summary>
		public static int getCompetitorForCharacter( int inCharacter )
		{
			int competitor = -1;

			for( int ii=0; ii<_character_for_competitor.Count; ii++ )
			{
				int character = _character_for_competitor[ii];

				if( character == inCharacter )
				{
					if( competitor != -1 )
					{
						Debug.Log( "Duplicate character assignment! char:" + inCharacter );
					}

					competitor = ii;
				}
			}

			return( competitor );
		}

		/// <summary>
		/// The character, position and distance lists are filled by resetVehicle and the score list
		/// by resetEverything; before that they are empty and indexing them throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		static List<int> _character_for_competitor = new List<int>();
		public static List<int> _position_for_competitor = new List<int>();
		public static List<float> _distance_for_competitor = new List<float>();
		public static List<int> _score_for_competitor = new List<int>();
		
		public static int getPositionForCompetitor( int inCompetitor )
		{
			// A competitor index of -1 is reported as position 5, the last of six.
			if( inCompetitor == -1 )
			{
				return( 5 );
			}

			return( _position_for_competitor[inCompetitor % MAX_COMPETITORS] );
		}

		public static void registerDistanceForCompetitor( int inCompetitor, float inDistance )
		{
			// Unlike the getters, this index is not wrapped, so it must be 0 to MAX_COMPETITORS-1.
			_distance_for_competitor[inCompetitor] = inDistance;
		}

		public static bool isCompetitorFinished( int inCompetitor )
		{
			if( currentRace != null )
			{
				return( currentRace.isCompetitorFinished( inCompetitor ) );
			}
			return( false );
		}

		/// <summary>
		/// A position counts every competitor with a greater distance plus every tied competitor
		/// with a higher index, so ties go to the higher index. Distances [10,20,20,5,0,0] give
		/// slot 2 position 0, slot 1 position 1 and slot 0 position 2.
		/// </summary>
		public static void recalculatePositions()
		{
			for( int ii=0; ii<MAX_COMPETITORS; ii++ )
			{
				int pos = 0;
				float dist = _distance_for_competitor[ii];

				for( int jj=0; jj<MAX_COMPETITORS; jj++ )
				{
					if( _distance_for_competitor[jj] > dist )
					{
						pos ++;
					}
					if( _distance_for_competitor[jj] == dist && ii < jj )
					{
						pos++;
					}
				}
				_position_for_competitor[ii] = pos;
			}
		}

		/// <summary>
		/// Turns a 0-based position into an ordinal: 0 gives "1st" and 7 gives "8th"; values above
		/// 7 fall back to "1st", and negative values return an error string.
		/// </summary>
		public static string stringFromPosition( int inVal )
		{
			if( inVal > -1 )
			{
				switch( inVal )
				{
				case 0:
					return( "1st" );
				case 1:
					return( "2nd" );
				case 2:
					return( "3rd" );
				case 3:
					return( "4th" );
				case 4:
					return( "5th" );
				case 5:
					return( "6th" );
				case 6:
					return( "7th" );
				case 7:
					return( "8th" );
				default:
					return( "1st" );
				}
			}
			return( "Error -1!" );
		}

	#endregion

	#region cleanup
		public static void ClearRaces()
		{
			
		}
	#endregion
}
