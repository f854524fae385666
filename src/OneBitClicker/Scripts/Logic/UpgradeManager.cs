/*
 * Prices upgrades for resource tools and for the town, and spends resources when they can be
 * afforded. GetCosts turns a target level into resource amounts through CalculateCost, and
 * GetProductionValue gives the output at a level. Upgrade and UpgradeTown check every cost against
 * ResourceManager before deducting any, so a failed attempt spends nothing. The single instance is
 * created lazily and reads the saved town level from GameProgress, so ResourceManager and
 * GameProgress must be usable when Instance is first read.
 */
using Assets.Puzzle.Scripts.Utility.Data;

namespace OneBitClicker.Scripts.Logic {
    using UnityEngine;

    public class UpgradeManager {
        private static UpgradeManager _upgradeManager;
        private readonly ResourceManager _resourceManager;
        
        private int _townLevel;

        /// <summary>
        /// Runs once, on first access to Instance. From then on, _townLevel is kept here and
        /// written back to GameProgress by UpgradeTown.
        /// </summary>
        private UpgradeManager() {
            _resourceManager = ResourceManager.Instance;
            
            GameProgress.Instance.Load(out GameProgress.TownState townState);
            _townLevel = townState.Level;
        }

        public static UpgradeManager Instance {
            get { return _upgradeManager ?? (_upgradeManager = new UpgradeManager()); }
        }

        public int TownLevel {
            get { return _townLevel; }
        }

        public Resource[] GetCosts(ResourceTypes resourceType, int i) {
            // Shifts the level down by one. With this clamp and the one in CalculateCost, levels
            // 0, 1 and 2 all price the same. For Food at level 1, i becomes 0 and CalculateCost
            // gives Round(1 * 1.5 + 18.5) = 20, which is halved and floored to 10 coins.
            i--;
            if (i < 0) i = 0;
            
            switch (resourceType) {
                case ResourceTypes.Population:
                    return new[] {
                        new Resource(
                            ResourceTypes.Coin,
                            Mathf.Floor(
                                CalculateCost(
                                    1.115f,
                                    i,
                                    .5f,
                                    10.5f
                                ) * 0.5f
                            )
                        ),
                        new Resource(
                            ResourceTypes.Wood,
                            Mathf.Floor(
                                CalculateCost(
                                    1.125f,
                                    i,
                                    1.5f,
                                    14.5f
                                ) * 0.5f
                            )
                        ),
                        new Resource(
                            ResourceTypes.Stone,
                            Mathf.Floor(
                                CalculateCost(
                                    1.15f,
                                    i,
                                    1f,
                                    18.5f
                                ) * 0.5f
                            )
                        )
                    };
                    
                case ResourceTypes.Food:
                    return new[] {
                        new Resource(
                            ResourceTypes.Coin,
                            Mathf.Floor(
                                CalculateCost(
                                    1.165f,
                                    i,
                                    1.5f,
                                    18.5f
                                ) * 0.5f
                            )
                        )
                    };
                    
                case ResourceTypes.Wood:
                    return new[] {
                        new Resource(
                            ResourceTypes.Coin,
                            Mathf.Floor(
                                CalculateCost(
                                    1.135f,
                                    i,
                                    1f,
                                    14.5f
                                ) * 0.5f
                            )
                        ),
                        new Resource(
                            ResourceTypes.Food,
                            Mathf.Floor(
                                CalculateCost(
                                    1.15f,
                                    i,
                                    1.5f,
                                    16.5f
                                ) * 0.5f
                            )
                        )
                    };
                case ResourceTypes.Stone:
                    return new[] {
                        new Resource(
                            ResourceTypes.Coin,
                            Mathf.Floor(
                                CalculateCost(
                                    1.125f,
                                    i,
                                    1f,
                                    14.5f
                                ) * 0.5f
                            )
                        ),
                        new Resource(
                            ResourceTypes.Wood,
                            Mathf.Floor(
                                CalculateCost(
                                    1.15f,
                                    i,
                                    1.5f,
                                    18.5f
                                ) * 0.5f
                            )
                        )
                    };
                // Coin, or any value without a case, gets null rather than an empty array.
                default:
                    return null;
            }
        }

        public float GetProductionValue(ResourceTypes resourceType, int i) {
            // Levels below 1 are treated as 1. Food at level 1 gives 0.9 + 1 * 1 / 10 = 1.0; at
            // level 10 the floored power is still 1, giving 1.9. The floor keeps that factor at 1
            // until the power reaches 2, which for 1.01 first happens at level 71.
            if (i < 1f) i = 1;

            switch (resourceType) {
                case ResourceTypes.Food:
                    return 0.9f + i * Mathf.Floor(Mathf.Pow(1.01f, i - 1) * 1f) / 10f;
                case ResourceTypes.Stone:
                    return 0.9f + i * Mathf.Floor(Mathf.Pow(1.016f, i - 1) * 1f) / 10f;
                case ResourceTypes.Wood:
                    return 0.9f + i * Mathf.Floor(Mathf.Pow(1.014f, i - 1) * 1f) / 10f;
                // Population is linear: three per town level.
                case ResourceTypes.Population:
                    return i * 3f;
                default:
                    return 0f;
            }
        }
        
        public float Upgrade(Tool tool) {
            ResourceTypes resourceType = tool.ResourceType;
            // The cost and output are for the next level; this method does not change the tool
            // itself.
            int i = tool.Level + 1;
            Resource[] costs = GetCosts(resourceType, i);

            // Every cost is checked before any is deducted, so an unaffordable upgrade leaves all
            // balances as they were and returns -1.
            foreach (Resource resource in costs) {
                if (_resourceManager.Get(resource.ResourceType).Value < resource.Value) 
                    return -1f;
            }

            foreach (Resource resource in costs) {
                _resourceManager.Get(resource.ResourceType).DecreaseBy(resource.Value);
            }

            return GetProductionValue(tool.ResourceType, i);
        }

        public void UpgradeTown() {
            int i = _townLevel + 1;
            Resource[] costs = GetCosts(ResourceTypes.Population, i);

            foreach (Resource resource in costs) {
                if (_resourceManager.Get(resource.ResourceType).Value < resource.Value)
                    return;
            }

            foreach (Resource resource in costs) {
                _resourceManager.Get(resource.ResourceType).DecreaseBy(resource.Value);
            }

            Resource population = _resourceManager.Get(ResourceTypes.Population);
            // From level 2 on, this adds the gap between the target and the current population, so
            // population ends at exactly 3 * i; at level 2 with 4 people, it adds 2 to reach 6.
            // The first level adds 3 whatever the current value.
            population.IncreaseBy(GetProductionValue(ResourceTypes.Population, i) - (i > 1 ? population.Value : 0));

            _townLevel++;
            // Loads the stored state before saving so that only Level is overwritten, and whatever
            // else the state holds is saved as loaded.
            GameProgress.Instance.Load(out GameProgress.TownState townState);
            townState.Level = _townLevel;
            GameProgress.Instance.Save(townState);
        }

        private float CalculateCost(float c, float i, float s, float min) {
            // Clamps i to at least 1. With the c values above 1 used in GetCosts, the power term
            // is then at least s, so the cost never falls below Round(s + min).
            if (i < 1) i = 1;
            return 
                Mathf.Round(Mathf.Pow(c, i - 1) * s + min);
        }
    }
}
