/*
 * Defines serializable unit configuration data: per-level stat blocks with optional extra
 * parameters, a unit definition asset holding those stats and prefabs per level, and a catalogue
 * asset pairing rarities with prices. The copy constructors give an independent copy of a stat
 * block. GetUnitDescr turns a definition's race and type into display text.
 */
using System.Collections.Generic;
using UnityEngine;
using AutoChess.Model;

namespace AutoChess.Model
{
	[System.Serializable]
	public class UnitParam
	{
		public UnitParamType paramType;
		public int value;
		public UnitParam(UnitParam copy)
		{
			paramType = copy.paramType;
			value = copy.value;
		}
	}
	[System.Serializable]
	public class UnitParams
	{
		public int health = 10;
		public int defence;
		public int damage = 1;
		public List<UnitParam> additionalParams = new List<UnitParam>();
		
		/// <summary>
		/// The extra parameters are copied one by one into new UnitParam objects, so changing the
		/// copy's list or its entries leaves the source untouched.
		/// </summary>
		public UnitParams(UnitParams copy)
		{
			health = copy.health;
			defence = copy.defence;
			damage = copy.damage;
			for(int i=0;i<copy.additionalParams.Count;i+=1)
			{
				additionalParams.Add(new UnitParam(copy.additionalParams[i]));
			}
		}
	}
	[CreateAssetMenu(fileName = "NewUnitDef", menuName = "Configs/UnitDef", order = 0)]
	public class UnitDef : ScriptableObject
	{
		public enum UnitType
		{
			Melee,
			Ranged,
		}

		public string unitId;
		public UnitType unitType;
		public UnitRace unitRace; 
		public UnitRarity unitRarity;
		public int numberToLevelUp = 3;
		public float attackCooldown = 1.0f;
		public int moveDistance = 3;
		public int attackDistance = 1;
		public List<UnitParams> paramsPerLevel = new List<UnitParams>();
		/// <summary>
		/// ShopItem.Init instantiates element 0 of this list, so any unit offered in the shop needs
		/// at least one prefab here.
		/// </summary>
		public List<GameObject> prefabsPerLevel = new List<GameObject>();
        /// <summary>
        /// Race labels differ from the enum names: Monster with Ranged gives "Robot Ranged". A race
        /// outside the three checked cases leaves the text empty, giving " Melee" with a leading
        /// space.
        /// </summary>
        public static string GetUnitDescr(UnitDef def)
        {
            string descr = string.Empty;
            if (def.unitRace == UnitRace.Human)
                descr = "Human";
            else if (def.unitRace == UnitRace.Monster)
                descr = "Robot";
            else if (def.unitRace == UnitRace.Zombie)
                descr = "Alien";
            descr += " " + def.unitType;
            return descr;
        }
		
	}
	[System.Serializable]
	public class PriceInfo
	{
		public UnitRarity unitRarity;
		public int price;
	}
	[CreateAssetMenu(fileName = "NewUnitsInfo", menuName = "Configs/UnitsInfo", order = 0)]
	public class UnitsInfo : ScriptableObject
	{
		public List<PriceInfo> prices = new List<PriceInfo>();
		public List<UnitDef> units = new List<UnitDef>();
	}
}
