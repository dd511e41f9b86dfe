/*
 * Holds the player's unlock flags, per-map progress and score tables, and moves them to and from
 * "SaveGame8.xml" through the shared save device. Loading writes its result into the static
 * Level.saveGame. If there is no device or the load fails, a fresh default instance is used
 * instead. Merging reads the same file into Level.saveGameMerge and folds it into the current
 * save. In screenshot mode, loads unlock everything and saves are skipped, so that unlocked state
 * is never written back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using EasyStorage;


namespace rock_a_block
{
	/// <summary>
	/// Game save. The data we're going to store.
	/// </summary>
	[Serializable]
	public class SaveGame
	{
	    public bool firstGame=true;
	    public int[] beaten;
	    public bool[] leaguesLocked;
	    public bool[] mapsLocked;
	    public bool[] opponentsLocked;
	    public bool[] addOnsLocked;
        public ScoreTable[] ScoreTables;
   
		public bool shownPause;
		public string lastName="Captain Z";

		/// <summary>
		/// Each of the four lock arrays has nine slots and starts fully locked. Then the first
		/// league, the first map, the first two opponents and the first four add-ons are opened.
		/// </summary>
		public SaveGame()
		{
			beaten = new int[9];
			addOnsLocked  = new bool[9];
			leaguesLocked = new bool[9];
			mapsLocked = new bool[9];
			opponentsLocked = new bool[9];
			
			for(int i=0;i<9;i++)
			{
				beaten[i] = 0;
				leaguesLocked[i] = true;
				mapsLocked[i] = true;
				opponentsLocked[i] = true;
				addOnsLocked[i] = true;
			}
			leaguesLocked[0] = false;
			mapsLocked[0] = false;
			opponentsLocked[0] = false;
			opponentsLocked[1] = false;
		
			addOnsLocked[0] = false;
			addOnsLocked[1] = false;
			addOnsLocked[2] = false;
			addOnsLocked[3] = false;
		
			firstGame = true;

			// create some default scores
				
			string[] names = {"Captain Z", "Bouncy Bob", "Anya", "Theo", "Brenna", "Otis", "Greta", "Lena", "Vera", "Hugo", "Felix", "Nora"};
        	// There are ten tables. Slots 0 to 8 hold times where lower is better, seeded with the
        	// twelve names at 180000, 190000 and so on up to 290000 ms. Slot 9 is the flipped
        	// best-run table, seeded with scores 14 down to 3. Twelve entries in a thirteen-slot
        	// table leave one placeholder in the last slot.
        	ScoreTables = new ScoreTable[10];
			for(int m=0;m<9;m++)
			{
		   	ScoreTables[m] = new ScoreTable(false);
		   	for(int i=0;i<names.GetLength(0);i++)
		      	ScoreTables[m].Add(new ScoreItem(names[i], 180000+i*10000, false) );
		   }
			ScoreTables[9] = new ScoreTable(true);
		   for(int i=0;i<names.GetLength(0);i++)
		      ScoreTables[9].Add(new ScoreItem(names[i], 14-i, true) );
		}

		
		// save code
		
		private void SerializeSaveGame(Stream stream)
		{
			PlatformerGame.serializerSaveGame.Serialize(stream, this);
		}
		
		private static void DeSerializeSaveGame(Stream stream)
		{
			Level.saveGame = PlatformerGame.serializerSaveGame.Deserialize(stream) as SaveGame;
			if(PlatformerGame.screenshot)
			{
				for(int i=0;i<9;i++)
  				{
   					Level.saveGame.leaguesLocked[i] = false;
					Level.saveGame.mapsLocked[i] = false;
					Level.saveGame.opponentsLocked[i]  = false;
	   				Level.saveGame.addOnsLocked[i]  = false;
				}
			}
		}
		
		private static void DeSerializeSaveGameMerge(Stream stream)
		{
			Level.saveGameMerge = PlatformerGame.serializerSaveGame.Deserialize(stream) as SaveGame;
		}

		
		/// <summary>
		/// Lock flags combine with AND, so anything unlocked in either save stays unlocked. The
		/// beaten values combine with bitwise OR, and firstGame stays true only if both saves say
		/// so. Any exception is swallowed, keeping whatever was merged before it.
		/// </summary>
		public static void DoMerge()
		{
		   try
		   {
				bool success = PlatformerGame.sharedSaveDevice.Load("SaveGame8.xml", new FileAction(DeSerializeSaveGameMerge));
				if(success)
				{
					for(int i=0;i<9;i++)
	  				{
	   					Level.saveGame.leaguesLocked[i] &= Level.saveGameMerge.leaguesLocked[i];
						Level.saveGame.mapsLocked[i] &= Level.saveGameMerge.mapsLocked[i];
						Level.saveGame.opponentsLocked[i] &= Level.saveGameMerge.opponentsLocked[i] ;
		   				Level.saveGame.addOnsLocked[i] &= Level.saveGameMerge.addOnsLocked[i] ;
		   				Level.saveGame.beaten[i] |= Level.saveGameMerge.beaten[i];
					}
					Level.saveGame.firstGame &= Level.saveGameMerge.firstGame;

		      		// now merge the scores
		      		
		      		for(int i=0;i<10;i++)
		      		for(int j=0;j<13;j++)
		      		if(i==9 || (Level.saveGameMerge.ScoreTables[i].items[j].timeMS < 180000))
		      		                {
		               			// Time entries at or above 180000 ms, which covers every seeded
		               			// default, are skipped so defaults are not re-added. Best-run
		               			// entries are all offered, and Add keeps only those better than
		               			// the table's current last slot.
		               			Level.saveGame.ScoreTables[i].Add(Level.saveGameMerge.ScoreTables[i].items[j]);
		      		}
		   		PlatformerGame.popup.Start("save game", "loaded", false, false);
				}
			}
			catch
				{}
		}
		
		/// <summary>
		/// Called by Draw() when save game should be saved.
		/// </summary>
        public void DoSave()
        {
        	if(PlatformerGame.screenshot)
        		return;

      	if(PlatformerGame.sharedSaveDevice!=null && PlatformerGame.deviceSelected)
        	{
					bool success = PlatformerGame.sharedSaveDevice.Save("SaveGame8.xml", new FileAction(SerializeSaveGame));

					if (!success)
						Trace.WriteLine("Failed to save file.");
			}
		}

		/// <summary>
		/// Called by LoadingScreen() when save game needs to be loaded.
		/// </summary>
		public static void DoLoad()
		{
			if( PlatformerGame.sharedSaveDevice == null || 
				!PlatformerGame.sharedSaveDevice.Load("SaveGame8.xml", new FileAction(DeSerializeSaveGame)) )
			{
					//could not load file

					Level.saveGame = new SaveGame();
		      }
		}
	}
}
