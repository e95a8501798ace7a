/*
 * Shows rolled units in a fixed set of shop slots and routes purchase clicks to GameUI. Each
 * ShopItem shows one offer with its caption, description, price and a level-0 model on a
 * mannequin, and remembers its slot index. ShopUI fills slots from the roll list in order, passes
 * clicks to GameUI.BuyUnit, and hides a slot by index when GameUI calls back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AutoChess.Model;

namespace AutoChess.UI
{
    public class ShopItem : MonoBehaviour
    {
        [SerializeField]
        private Text caprion;
        [SerializeField]
        private Text descr;
        [SerializeField]
        private Text price;
        [SerializeField]
        private Transform mannequin;

        private UnitDef def;
        private int index;
        private GameObject model;

        public void Init(ShopItemInfo info, int index)
        {
            this.index = index;
            this.def = info.def;
            caprion.color = info.color;
            caprion.text = def.unitId;
            descr.text = UnitDef.GetUnitDescr(def);
            price.text = "x" + info.price;
            

            // Slots are reused between rolls, so the previous model is destroyed before the new
            // one is created.
            if(model != null)
            {
                Destroy(model);
            }

            model = Instantiate(def.prefabsPerLevel[0]);
            model.transform.position = mannequin.position;
            model.transform.SetParent(mannequin);
            // The layer is copied only to objects that carry a Renderer, so the model draws on the
            // mannequin's layer.
            var rends = model.GetComponentsInChildren<Renderer>();
            foreach(var rend in rends)
            {
                rend.gameObject.layer = mannequin.gameObject.layer;
            }
        }

        public UnitDef GetDef()
        {
            return def;
        }

        public int GetIndex()
        {
            return index;
        }
    }
    public class ShopItemInfo
    {
        public UnitDef def;
        public Color color;
        public int price;
    }
    public class ShopUI : MonoBehaviour
    {
        [SerializeField]
        private List<ShopItem> shopItems = new List<ShopItem>();

        public void ShowUnits(List<ShopItemInfo> items)
        {
            // A short list leaves the remaining slots showing their previous contents; Min stops
            // either list from being indexed past its end.
            if(items.Count < shopItems.Count)
            {
                Debug.LogWarning("Wrong number of units to roll");
            }
            for(int i=0;i<Mathf.Min(items.Count, shopItems.Count); i+=1)
            {
                shopItems[i].gameObject.SetActive(true);
                // Slot i receives index i, which HideUnit later looks up.
                shopItems[i].Init(items[i], i);
            }
        }

        public void OnBuyUnit(ShopItem item)
        {
            GameUI.instance.BuyUnit(item.GetDef(), item.GetIndex());
        }

        public void HideUnit(int index)
        {
            // Indexes match positions because ShowUnits assigns them in order; a slot whose index
            // has never been set still reports 0.
            shopItems.Find(x => x.GetIndex() == index).gameObject.SetActive(false);
        }
    }
}
