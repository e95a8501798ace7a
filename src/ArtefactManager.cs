using System;
using System.Collections.Generic;
using UnityEngine;

namespace AutoChess
{
    /// <summary>
    /// Holds the artefacts the hero has picked up.
    /// </summary>
    public class ArtefactManager : MonoBehaviour
    {
        private List<ArtefactType> heroArtifacts = new List<ArtefactType>();

        public List<ArtefactType> GetHeroArtifacts()
        {
            return heroArtifacts;
        }

        public void AddRandomArtifactToHero()
        {
            Array types = Enum.GetValues(typeof(ArtefactType));
            heroArtifacts.Add((ArtefactType)types.GetValue(UnityEngine.Random.Range(0, types.Length)));
        }
    }
}
