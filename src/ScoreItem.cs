/*
 * A single score-table entry whose ordering depends on flip. With flip false, smaller timeMS sorts
 * first; with flip true, larger timeMS sorts first. Sorting a table whose items share one flip
 * value therefore puts the best entry at index 0.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace rock_a_block
{
    [Serializable]
    public struct ScoreItem:IComparable
    {
        public string name;
        public int timeMS;
		public bool flip;    // the higher the better

        public ScoreItem(string aname, int atime, bool aflip)
        {
        	name = aname;
        	timeMS = atime;
           flip = aflip;
        }
        
        /// <summary>
        /// Only this item's flip is consulted, and an argument that is not a ScoreItem compares as
        /// equal.
        /// </summary>
        public int CompareTo(Object obj)
        {
        	if(flip)
        	{
				if(obj is ScoreItem)
				{
					ScoreItem part=(ScoreItem) obj;
					
					if(part.timeMS == this.timeMS)
						return 0;
					if(part.timeMS < this.timeMS)
						return -1;
					if(part.timeMS > this.timeMS)
						return 1;
				}
			}
			else
			{
				if(obj is ScoreItem)
				{
					ScoreItem part=(ScoreItem) obj;
					
					if(part.timeMS == this.timeMS)
						return 0;
					if(part.timeMS < this.timeMS)
						return 1;
					if(part.timeMS > this.timeMS)
						return -1;
				}
			}
			return 0;
        }
    }
}
