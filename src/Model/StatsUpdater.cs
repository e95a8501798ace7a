/*
 * Loops over a supplied list of units on each call and keeps no state of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using AutoChess.Model;

namespace AutoChess.Model
{
	public class StatsUpdater
	{
		public StatsUpdater()
		{
		}
		
		public void UpdateStats(List<UnitBase> units)
		{
			foreach(var unit in units)
			{
				
			}
		}
	}
}
