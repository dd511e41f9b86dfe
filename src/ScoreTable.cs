/*
 * A fixed table of thirteen ScoreItem slots kept sorted best-first, with the worst entry in the
 * last slot. Add and TopScore compare only against that last slot. Draw lists the first twelve
 * entries as names with either formatted times or raw scores.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace rock_a_block
{
    [Serializable]
    public class ScoreTable
    {
        int size;
        public ScoreItem[] items;

        public ScoreTable()
        {
        	size = 13;
        	items = new ScoreItem[size];

        	for(int i=0;i<size;i++)
        	{
        		items[i].timeMS = 999999;
        		items[i].name = "unknown";
        		items[i].flip = false;
        	}
        }

        /// <summary>
        /// With flipped set, placeholders hold 1 with flip true, so any score above 1 beats them.
        /// Otherwise they hold 999999 ms, which any lower time beats, and flip keeps its default of
        /// false.
        /// </summary>
        public ScoreTable(bool flipped)
        {
        	size = 13;
        	items = new ScoreItem[size];

        	for(int i=0;i<size;i++)
        	{
        		if(flipped)
        		{
	        		items[i].flip = true;
		    		items[i].timeMS = 1;
        			items[i].name = "unknown";
        		}
        		else
        		{
        			items[i].timeMS = 999999;
        			items[i].name = "unknown";
        		}
        	}
        }

		// returns true if item has been added

        public bool Add(ScoreItem item)
        {
        	// make sure username does not contain an characters that make font not drawn

			if(item.name == null)
			   item.name="anonymous";

        	// Characters the menu font cannot draw are replaced by '-' in place, so the length
        	// stays the same and the loop bounds stay valid. For example, "Zoë" becomes "Zo-" if
        	// the font lacks 'ë'.
        	int len = item.name.Length;
           for(int j=0; j<item.name.Length; j++)
            {
                if(!Menu.font.Characters.Contains(item.name[j]))
                    item.name = item.name.Substring(0, j) + "-" + item.name.Substring(j+1, len-j-1);
            }

           if(item.flip)
           {
        		// A better entry overwrites the current worst slot, and the sort moves it into
        		// rank. The previous last entry drops out of the table.
        		if(item.timeMS > items[size-1].timeMS)
				{
					items[size-1]=item;
					Array.Sort(items);
					return true;
				}
			}
			else
			{
        		if(item.timeMS < items[size-1].timeMS)
				{
					items[size-1]=item;
					Array.Sort(items);
					return true;
				}
			}

        	return false;
        }
        
        public bool TopScore(int time)
        {
        	if(items[size-1].flip)
        	{
				if(time > items[size-1].timeMS)
					return true;
				else 
					return false;
			}
			else
			{
				if(time < items[size-1].timeMS)
					return true;
				else 
					return false;
			}
		}
			
        public void Draw(SpriteBatch spriteBatch, int mapIndex)
        {
        	string mapName;
        	// Index 10 selects the best-run table, which has no track image and shows raw scores.
        	// Other indexes are one-based positions into mapNames and mapImages.
        	if(mapIndex == 10)
        		mapName = "best run";
        	else
        		mapName = "track " + PlatformerGame.mapNames[mapIndex-1];

			float y = 100;
        	Vector2 p = new Vector2(640 - Menu.font.MeasureString(mapName).X*0.5f, y);
			Color col = new Color(0, 53, 128, 255);
			Color col1 = new Color(55, 55, 55, 55);

			// draw track image

			Texture2D mapImage = null;
			if(mapIndex != 10)
					mapImage = PlatformerGame.mapImages[mapIndex-1];

			if(mapImage!=null)
			{
				Vector2 imagePos = new Vector2((1280-mapImage.Width)*0.5f, (720-mapImage.Height)*0.5f);
				spriteBatch.Draw(mapImage, imagePos, col1);
			}

        	spriteBatch.DrawString(Menu.font, mapName, p, col);
        	y += 38;
        	for(int i=0;i<size-1;i++)
        	{
				p.Y = y;

           	// For example, 185430 ms gives min 3, sec 5 and hun 43, shown as "3:05:43".
           	int min = items[i].timeMS/60000;
           	int sec = (items[i].timeMS-min*60000)/1000;
           	int hun = (items[i].timeMS-min*60000-sec*1000)/10;

           	string timeStr = min.ToString() + ":" + sec.ToString("00") + ":" + hun.ToString("00");

        		p.X = 300;
        		if(items[i].name != null)
        			spriteBatch.DrawString(Menu.font, items[i].name, p, col);
        		p.X = 900;

        		if(mapIndex == 10)
	        		spriteBatch.DrawString(Menu.font, items[i].timeMS.ToString(), p+new Vector2(50,0), col);
	        	else
	        		spriteBatch.DrawString(Menu.font, timeStr, p, col);
	        	y += 38;
	     }
     }
    }
}
