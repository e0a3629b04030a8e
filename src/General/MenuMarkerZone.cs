/*
 * Starting zone that accepts a tracked object only if its symbol id belongs to one of the
 * configured marker prefabs. The accepted ids are gathered once in Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Input;
using TUIO;
using UnityEngine;

namespace Assets.Scripts.General
{
    /// <summary>
    /// Zone which should contain the menu marker to navigate through the menu.
    /// </summary>
    public class MenuMarkerZone : MarkerStartingZone
    {
        [SerializeField]
        private MarkerObject[] markers;

        private List<int> markerIds;

        protected override void Awake()
        {
            base.Awake();

            markerIds = new List<int>();
            foreach (MarkerObject mo in markers)
            {
                // Ids from every prefab go into one flat list; duplicates do no harm because the
                // list is only searched.
                markerIds.AddRange(mo.PossibleMarkerIds);
            }
        }

        public override bool CheckMarkerAcceptance(MarkerObject prefab, TuioObject tuioObject, Vector2 worldPosition)
        {
            // The prefab and the position are ignored; acceptance depends on the symbol id alone,
            // found by a linear search.
            return markerIds.Contains(tuioObject.getSymbolID());
        }
    }
}
