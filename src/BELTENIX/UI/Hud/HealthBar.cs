/*
 * Draws the hero's health as a row of containers, each holding HEALTH_PER_CONTAINER points.
 * SetHealth swaps the watched Health: it unsubscribes from the old one and destroys its
 * containers, then subscribes to the new one and redraws at once. Every change event grows the row
 * to fit the maximum health and refills the containers in order.
 */
using BELTENIX;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
    public class HealthBar : MonoBehaviour
    {
        public HealthContainer ContainerPrefab;
        public float ContainerPadding = 200;

        public const float HEALTH_PER_CONTAINER = 4;
        Health heroHealth;
        List<HealthContainer> containers = new List<HealthContainer>();

        public void SetHealth(Health health)
        {
            Unhook();
            heroHealth = health;
            Hookup();
        }

        void Unhook()
        {
            if (heroHealth != null)
            {
                heroHealth.OnChanged -= OnChanged;
            }

            ClearContainers();
        }

        void Hookup()
        {
            if (heroHealth != null)
            {
                heroHealth.OnChanged += OnChanged;
                // Called with a zero delta to build and fill the containers immediately.
                OnChanged(0);
            }
        }

        void OnChanged(int delta)
        {
            CreateMissingContainers();

            UpdateContainerStates();
        }

        void ClearContainers()
        {
            foreach (HealthContainer container in containers)
            {
                Destroy(container.gameObject);
            }
            containers.Clear();
        }

        void CreateMissingContainers()
        {
            int maxHealth = heroHealth.MaxValue;
            // Divides as floats and then rounds up. A MaxValue of 10 gives 2.5, so 3 containers,
            // while 8 gives exactly 2.
            int containersCount = Mathf.CeilToInt(maxHealth / HEALTH_PER_CONTAINER);
            if (containersCount > containers.Count)
            {
                for (int i = containers.Count; i < containersCount; i++)
                {
                    HealthContainer container = CreateNewContainer();
                    Vector3 pos = container.transform.localPosition;
                    // Containers sit ContainerPadding apart along x, by index.
                    pos.x = i * ContainerPadding;
                    container.transform.localPosition = pos;
                }
            }

            int containerIndex = 0;
            // After the maximum drops, surplus containers are deactivated rather than destroyed,
            // and they reappear if it rises again.
            foreach (HealthContainer container in containers)
            {
                container.gameObject.SetActive(containerIndex < containersCount);
                containerIndex++;
            }
        }

        void UpdateContainerStates()
        {
            // Health is spent from the first container onward. A Value of 6 gives 1.5, so the
            // first container gets 1, the second 0.5 and the rest 0 after clamping.
            float filledContainers = heroHealth.Value / HEALTH_PER_CONTAINER;

            foreach (HealthContainer container in containers)
            {
                float healthInContainer = Mathf.Clamp(filledContainers, 0, 1);
                container.UpdateState(healthInContainer);

                filledContainers--;
            }
        }

        HealthContainer CreateNewContainer()
        {
            HealthContainer container = GameObject.Instantiate(ContainerPrefab, transform.position, Quaternion.identity);
            // Parented keeping world position, then the scale is reset to one so the parent's
            // scale does not resize the container.
            container.transform.SetParent(this.transform, true);
            container.transform.localScale = Vector3.one;
            containers.Add(container);

            return container;
        }

        private void OnDestroy()
        {
            // Unsubscribes so the Health event no longer calls into a destroyed component.
            Unhook();
        }
    }
}
