/*
 * Holds endless-mode tuning values as an asset and turns a JSON resource into area, ball and prop
 * data plus lookup tables. LoadSpawnTables must run before Areas, Balls, Props, the lookup
 * dictionaries or the Get methods are used, because those fields stay null until it fills them. It
 * parses areas, then balls, then the Spawning section, then props, then PropSpawning. Each
 * spawning section needs the name map built in the step before it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using System.Text.RegularExpressions;

namespace EndlessMode
{
	/// <summary>
	/// Acts holds zero-based act numbers, which are matched against the argument of GetAreasForAct.
	/// </summary>
	public class AreaData
	{
		public string Name;
		public int LevelCount;
		public int[] Acts;
	}

	public class BallData
	{
		public string Name;
		public int Rarity;
		public int Cost;
		public BallPerson.BallPersonType Type;
		public int EarliestLevel;
		public int MaxCount;
		public float MaxRatio;
	}

	public class PropData
	{
		public string Name;
		public int Cost;
		public bool DontDuplicate;
		/// <summary>
		/// Cached prefab, filled on the first read of PropPrefab.
		/// </summary>
		private Prop prop;

		public string prefabName
		{
			get
			{
				return "_Prefabs/Endless/Props/" + Name;
			}
		}

		public Prop PropPrefab
		{
			get
			{
				// Resources.Load returns null for a missing prefab, so a missing one is looked up
				// again on every read.
				if (prop == null)
				{
					prop = Resources.Load<Prop>(prefabName);
				}
				return prop;
			}
		}

		public int Width
		{
			get
			{
				// Reads the prefab's footprint in grid cells. Entries in the Props array always
				// have a prefab, because loading drops those without one.
				return PropPrefab.Width;
			}
		}

		public int Height
		{
			get
			{
				return PropPrefab.Height;
			}
		}
	}

	[CreateAssetMenu(fileName = "Endless mode properties", menuName = "Pool Panic/Endless Mode Properties")]
	public class EndlessModeProperties : ScriptableObject
	{
		public enum ActRepeatType
		{
			Loop,
			Cap,
		}

		public enum WhiteBallPotActions
		{
			LoseLife,
			LoseTimeFixed,
			LoseTimePercent,
			NoPenalty
		}

		[Header("Level structure")]
		public int LevelsPerAct = 1;
		public int ActCount = 4;
		public int ActLoop = 1;
		public ActRepeatType ActRepeat;

		[Header("Time")]
		public float MaxTime = 120f;
		public float StartingTime = 120f;
		public float TimeBonusPerLevel = 20f;
		public float TimeLossPerAct = 2f;
		public int DefaultBallBonusTime = 10;
		public float timeMultiplier = 0.6f;
		public float timeMultiplierLowTime = 0.4f;
		public int TimeLowLimit = 10;

		[Header("Lives")]
		public int StartingLives = 3;

		[Header("Table generation")]
		public int StartingPoints = 3;
		public int PointsPerLevel = 1;

		[Header("Combo")]
		public float ComboTimerMax = 5;

		[Header("Bonus ball")]
		public float bonusBallDuration = 20;
		public float bonusBallExitSpeed = 100;

		[Header("Bonus Items")]
		public float BonusItemSpawnVelocity = 30;

		[Header("Fouls")]
		public WhiteBallPotActions actionOnWhitePot = WhiteBallPotActions.LoseLife;
		public int TimeLostOnWhitePot = 20;
		public float TimePercentLostOnWhitePot = 0.3f;

		[Header("Spawning")]
		public string spawnTableFilename = "_JSON/PoolPanicEndlessMode";
		private JSONNode data;
		private AreaData[] areas;
		private BallData[] balls;
		private PropData[] props;
		public GameObject[] hatsList;

		private Dictionary<BallPerson.BallPersonType, BallData> ballsByType;
		/// <summary>
		/// Maps each inner key of the Spawning section to the balls flagged true for it;
		/// PropSpawnTable does the same for props.
		/// </summary>
		private Dictionary<string, List<BallData>> spawnTable;
		private Dictionary<string, List<PropData>> propSpawnTable;

		public AreaData[] Areas
		{
			get
			{
				return areas;
			}
		}

		public BallData[] Balls
		{
			get
			{
				return balls;
			}
		}

		public PropData[] Props
		{
			get
			{
				return props;
			}
		}

		public Dictionary<BallPerson.BallPersonType, BallData> BallsByType
		{
			get
			{
				return ballsByType;
			}
		}

		public Dictionary<string, List<BallData>> SpawnTable
		{
			get
			{
				return spawnTable;
			}
		}

		public Dictionary<string, List<PropData>> PropSpawnTable
		{
			get
			{
				return propSpawnTable;
			}
		}

		/// <summary>
		/// Each call rebuilds every array and table from the resource, replacing earlier results.
		/// </summary>
		public void LoadSpawnTables()
		{
			data = JSONNode.LoadFromResources(spawnTableFilename);

			List<AreaData> areaList = new List<AreaData>();
			foreach (JSONNode entry in data["Areas"].Children)
			{
				AreaData area = new AreaData();
				area.Name = entry["Name"];
				area.LevelCount = entry["LevelCount"].AsInt;

				// The Acts node is split as JSON text. For example, [1,3] splits into "[1" and
				// "3]"; stripping non-digits gives 1 and 3, and subtracting 1 stores 0 and 2.
				string[] acts = entry["Acts"].ToString().Split(',');
				area.Acts = new int[acts.Length];
				for (int i = 0; i < acts.Length; i++)
				{
					Regex rgx = new Regex("[^0-9]");
					string stripped = rgx.Replace(acts[i], string.Empty);
					// A piece with no digits is skipped, leaving that slot at 0.
					if (stripped == string.Empty)
						continue;
					area.Acts[i] = int.Parse(stripped) - 1;
				}
				areaList.Add(area);
			}
			this.areas = areaList.ToArray();

			this.ballsByType = new Dictionary<BallPerson.BallPersonType, BallData>();
			Dictionary<string, BallData> dataByName = new Dictionary<string, BallData>();
			List<BallData> ballsList = new List<BallData>();
			foreach (JSONNode entry in data["Balls"].Children)
			{
				BallData ball = new BallData();
				ball.Name = entry["Name"];
				ball.Cost = entry["Cost"].AsInt;
				ball.Rarity = entry["Rarity"].AsInt;
				// The type comes from the name. If two entries share a type, the later one wins in
				// BallsByType.
				ball.Type = BallPerson.TypeFromName(ball.Name);
				ball.MaxCount = entry["MaxCount"].AsInt;
				ball.MaxRatio = entry["MaxRatio"].AsFloat;
				ball.EarliestLevel = entry["EarliestLevel"].AsInt;
				ballsList.Add(ball);
				ballsByType[ball.Type] = ball;
				dataByName[ball.Name] = ball;
			}
			this.balls = ballsList.ToArray();

			spawnTable = new Dictionary<string, List<BallData>>();
			// Outer keys are ball names and must match a Balls entry whenever any of their flags
			// is true, otherwise the dictionary lookup throws. Each inner value of true adds the
			// ball under that inner key, so one ball can appear in several lists.
			foreach (KeyValuePair<string, JSONNode> kvp in data["Spawning"].AsObject)
			{
				foreach (KeyValuePair<string, JSONNode> inner in kvp.Value.AsObject)
				{
					if (inner.Value.AsBool == true)
					{
						BallData ball = dataByName[kvp.Key];
						if (SpawnTable.ContainsKey(inner.Key) == false)
						{
							SpawnTable[inner.Key] = new List<BallData>();
						}

						SpawnTable[inner.Key].Add(ball);
					}
				}
			}

			List<PropData> propsList = new List<PropData>();
			Dictionary<string, PropData> propsByName = new Dictionary<string, PropData>();
			foreach (JSONNode entry in data["Props"].Children)
			{
				PropData prop = new PropData();
				prop.Name = entry["Name"];
				// Reading PropPrefab loads the prefab. A missing one is logged, and the entry is
				// left out of Props and the name map.
				if (prop.PropPrefab == null)
				{
					Debug.LogError("No prefab with name " + prop.prefabName);
					continue;
				}
				prop.Cost = entry["Cost"].AsInt;
				prop.DontDuplicate = entry["DontDuplicate"].AsBool;
				propsList.Add(prop);
				propsByName[prop.Name] = prop;
			}
			this.props = propsList.ToArray();

			this.propSpawnTable = new Dictionary<string, List<PropData>>();
			foreach (KeyValuePair<string, JSONNode> kvp in data["PropSpawning"].AsObject)
			{
				foreach (KeyValuePair<string, JSONNode> inner in kvp.Value.AsObject)
				{
					if (inner.Value.AsBool == true)
					{
						// A prop left out above has no entry here, so a true flag for it in
						// PropSpawning throws.
						PropData prop = propsByName[kvp.Key];
						if (PropSpawnTable.ContainsKey(inner.Key) == false)
						{
							PropSpawnTable[inner.Key] = new List<PropData>();
						}

						PropSpawnTable[inner.Key].Add(prop);
					}
				}
			}
		}

		/// <summary>
		/// Returns a new list, which is empty when no area lists the zero-based act.
		/// </summary>
		public List<AreaData> GetAreasForAct(int actNumber)
		{
			List<AreaData> areas = new List<AreaData>();
			for (int i = 0; i < this.areas.Length; i++)
			{
				AreaData area = this.areas[i];
				if (Array.IndexOf(area.Acts, actNumber) != -1)
				{
					areas.Add(area);
				}
			}
			return areas;
		}

		public AreaData GetAreaByName(string name)
		{
			for (int i = 0; i < areas.Length; i++)
			{
				AreaData area = areas[i];
				// Names compare case-insensitively; the method returns null when nothing matches.
				if (area.Name.ToLower() == name.ToLower())
				{
					return area;
				}
			}

			return null;
		}

		public PropData GetPropByName(string name)
		{
			for (int i = 0; i < props.Length; i++)
			{
				PropData prop = props[i];
				// Unlike GetAreaByName, this match is case-sensitive.
				if (prop.Name == name)
				{
					return prop;
				}
			}

			return null;
		}
	}
}
