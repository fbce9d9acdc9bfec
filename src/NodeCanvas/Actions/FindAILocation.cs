/*
 * Chooses a random AILocation under a given parent object and stores its GameObject on the
 * blackboard. Locations can first be filtered by distance to the hero or the agent, and by whether
 * the main camera sees them. The task fails when no location survives the filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GAF.Extras;
using BELTENIX;
using BELTENIX.Battles;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
  [Category("BELTENIX - AI")]
  [AgentType(typeof(Transform))]
  [Name("Find AI Location")]
  public class FindAILocation : ActionTask
  {
    /// <summary>
    /// Near modes keep locations within the radius and Away modes keep those at or beyond it, so a
    /// location exactly on the radius passes both.
    /// </summary>
    public enum Mode
    {
      All,
      NearHero,
      NearMe,
      AwayFromHero,
      AwayFromMe
    }

    public Mode FilterMode;
    public float HeroRadius = 3;
    public float MeRadius = 3;
    public BBGameObject AILocationsParent;
    public bool ExcludeOffscreen = true;
    [BlackboardOnly]
    public BBGameObject SaveAs;

    protected override string info
    {
      get { return "Find AI Location"; }
    }

    protected override void OnExecute()
    {
      // GetComponentsInChildren also searches the parent itself and returns an empty array rather
      // than null when nothing matches.
      AILocation[] locations = AILocationsParent.value.GetComponentsInChildren<AILocation>();
      if (locations != null && locations.Length > 0)
      {
        IEnumerable<AILocation> filteredLocations;
        switch (FilterMode)
        {
          case Mode.NearHero:
            // The lambda reads the hero's position only when the query is enumerated further down,
            // not here.
            filteredLocations = locations.Where(aiLocation => (aiLocation.transform.position - Gameplay.Instance.Hero.transform.position).XY().magnitude <= HeroRadius);
            break;
          case Mode.NearMe:
            filteredLocations = locations.Where(aiLocation => (aiLocation.transform.position - agent.transform.position).XY().magnitude <= MeRadius);
            break;
          case Mode.AwayFromHero:
            filteredLocations = locations.Where(aiLocation => (aiLocation.transform.position - Gameplay.Instance.Hero.transform.position).XY().magnitude >= HeroRadius);
            break;
          case Mode.AwayFromMe:
            filteredLocations = locations.Where(aiLocation => (aiLocation.transform.position - agent.transform.position).XY().magnitude >= MeRadius);
            break;
          default:
            filteredLocations = locations;
            break;
        }

        if (ExcludeOffscreen)
        {
          // The filters chain lazily, so Any() and ToArray() below each run the distance and
          // visibility checks again.
          filteredLocations = filteredLocations.Where((aiLocation => aiLocation.transform.IsSeenByMainCamera()));
        }

        if (filteredLocations.Any())
        {
          AILocation[] locs = filteredLocations.ToArray();
          // The int overload of Random.Range excludes the upper bound, so every index from 0 to
          // Length-1 can be picked.
          SaveAs.value = locs[UnityEngine.Random.Range(0, locs.Length)].gameObject;
          EndAction(true);
        }
        else
        {
          EndAction(false);
        }
      }
      else
      {
        Debug.LogWarning("No valid AI Locations found in children.");
        EndAction(false);
      }
    }
  }
}
