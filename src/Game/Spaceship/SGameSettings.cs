/*
 * Remembers, per marker id, the name of the part entity chosen for it. SGameManager reads the name
 * back when that marker enters the playing field.
 */
using System.Collections.Generic;
using Assets.Scripts.HelperBehaviours;

namespace Assets.Scripts.Game.Spaceship
{
	public class SGameSettings : PersistentSingletonMonoBehaviour<SGameSettings>
	{
		private Dictionary<int, string> spaceshipPartEntityNamesByMarkerId;

		protected override void OnFirstLoad()
		{
			base.OnFirstLoad();

			spaceshipPartEntityNamesByMarkerId = new Dictionary<int, string>();
		}

		#region SpaceshipPartEntities

		public void SaveSpaceshipPartEntityName(int markerId, SEntity spaceshipPartEntity)
		{
			// Passing null forgets the marker's entry.
			if (spaceshipPartEntity == null)
			{
				spaceshipPartEntityNamesByMarkerId.Remove(markerId);
			}
			else
			{
				spaceshipPartEntityNamesByMarkerId[markerId] = spaceshipPartEntity.name;
			}
		}

		public bool HasSavedSpaceshipPartEntityName(int markerId)
		{
			return spaceshipPartEntityNamesByMarkerId.ContainsKey(markerId);
		}

		public string GetSavedSpaceshipPartEntityName(int markerId)
		{
			// Throws for an unknown id, so callers check HasSavedSpaceshipPartEntityName first.
			return spaceshipPartEntityNamesByMarkerId[markerId];
		}

		#endregion
	}
}
