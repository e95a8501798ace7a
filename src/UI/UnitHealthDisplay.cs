/*
 * Draws a health bar that follows one unit on screen. Each display subscribes to the static
 * UnitBase damage and death events in Awake and unsubscribes in OnDestroy. Because every display
 * hears every unit's events, the handlers ignore events for other units. The bar updates on damage
 * and destroys itself when its unit dies.
 */
using UnityEngine;
using UnityEngine.UI;
using AutoChess.Model;

namespace AutoChess.UI
{
    public class UnitHealthDisplay : MonoBehaviour
    {
        private UnitBase unit;
        private Camera mainCam;
        [SerializeField]
        private Slider progress;
        [SerializeField]
        private Image fillImage;
        private float offset = 2.5f;

        public void Init(UnitBase unit)
        {
            this.unit = unit;
            progress.maxValue = 1;
            progress.value = 1;
		    // Enemy bars are red and friendly bars are green.
		    fillImage.color = unit.IsEnemy() ? Color.red : Color.green;
        }

        private void Awake()
        {
            UnitBase.OnTakeDamage += OnUnitTakeDamage;
            UnitBase.OnDie += OnUnitDie;
            mainCam = Camera.main;
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the static events from calling handlers on destroyed displays.
            UnitBase.OnTakeDamage -= OnUnitTakeDamage;
            UnitBase.OnDie -= OnUnitDie;
        }

        private void Update()
        {
            if(unit == null) return;
            // A world point 2.5 units above the unit is projected to screen space, so the bar sits
            // over the unit's head.
            transform.position = mainCam.WorldToScreenPoint(unit.transform.position + offset * Vector3.up);
        }

        private void OnUnitDie(UnitBase unit)
        {
            if(this.unit != unit)
                return;
            Destroy(gameObject);
        }

        private void OnUnitTakeDamage(UnitBase unit, int current, int max)
        {
            if(this.unit != unit)
                return;
            // For example, 3 of 12 health sets the bar to 0.25.
            progress.value = (float)current/max;
        }
    }
}
