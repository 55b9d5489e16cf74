/*
 * Holds level-generation settings seeded from player experience, and a generic pairing of an
 * object with its sort key.
 */
using System.Collections.Generic;
using LG_V3;

namespace LG_V3
{
	public class LevelGenerationOptions
	{
		public int Seed;
		public int _Dependancies;
		public List<LevelGenerationDependanies> Dependancies
		{
			set
			{
				// Write-only: the flag values are ORed into one bitmask, and an empty list yields
				// 0.
				_Dependancies = 0;
				for (int d = 0; d < value.Count; d++)
				{
					_Dependancies |= (int)value[d];
				}
			}
		}
        public int Difficulty = 9;
        public string LandID = "Land01";
        public LevelGenerationOptions(int Experience)
		{
            _Dependancies = (int)SelleTra.DependanciesAt(Experience);
            Difficulty = SelleTra.GetLevel(Experience);
        }
    }

	public struct ListSortItem<T, T2>
	{
		public T Object;
		public T2 Sorter;
		public ListSortItem(T o, T2 value)
		{
			Object = o;
			Sorter = value;
		}
	}
}
