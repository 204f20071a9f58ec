/*
 * Shows a world-map popup that tracks the selected region on screen, shows its localized name and
 * entrance options, and loads the chosen region when an entrance is pressed. Show assigns Region,
 * picks the left/right or single entrance panel, wires a city button when a player-nation city
 * matches the region, aims the map camera at the region and opens the Animator. Update then keeps
 * the popup over the region every frame. Each Enter variant asks WorldMapManager to load a region
 * at a spawn id and then calls Hide, which clears the camera target and closes the Animator. Start
 * must run before DoShow or Hide, because anim is only fetched there.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;

public class RegionInfo : MonoBehaviour {
    public Vector2 offset;
    public TextMeshProUGUI regionName;
    public TextMeshProUGUI description;
    public RectTransform unique;
    public RectTransform leftRight;
    public RectTransform cities;
    public RectTransform demo;

    public TextMeshProUGUI cityName;
    public Button enterCityButton;

    Animator anim;
    WorldMapRegion region;
    public WorldMapRegion Region {
        set {
            region = value;
            // A leading "#" is stripped, so "#Kuda" and "Kuda" both resolve to the localization
            // key "region.Kuda".
            this.regionName.text = LanguageManager.Instance.GetString("region." + (region.region.regionName.StartsWith("#") ? region.region.regionName.Substring(1) : region.region.regionName));
        }
        get { return region; }
    }

    void Start() {
        anim = GetComponent<Animator>();
        this.description.gameObject.SetActive(false);
    }

    void Update() {
        if (Region) {
            SetPosition(Region.transform.position + (Vector3) offset);
        }
    }

    public void Enter() {
        // The alternative destination is used only when a condition name is set and that flag
        // reads true; a missing flag defaults to false.
        bool condition = !string.IsNullOrEmpty(this.Region.alternativeCondition) ? WorldMapManager.Instance.GetBool(this.Region.alternativeCondition, false) : false;

        if (condition) {
            WorldMapManager.Instance.LoadRegion(this.Region.alternativeRegion, this.Region.alternativeID);
        } else {
            WorldMapManager.Instance.LoadRegion(this.Region.region.regionName, this.Region.startID);
        }

        Hide();
    }

    public void EnterLeft() {
        string regionName = this.Region.region.regionName;
        // With the forceOldKuda flag set, plain "Kuda" becomes "#Kuda". "#"-prefixed names then
        // load at "reg-left", others at "StartLeft".
        if (WorldMapManager.Instance.GetBool("forceOldKuda", false) && regionName == "Kuda") {
            regionName = "#Kuda";
        }
        if (regionName.StartsWith("#")) {
            WorldMapManager.Instance.LoadRegion(regionName, "reg-left");
        } else {
            WorldMapManager.Instance.LoadRegion(regionName, "StartLeft");
        }
        
        Hide();
    }

    public void EnterRight() {
        string regionName = this.Region.region.regionName;
        // Same redirect as EnterLeft, but the spawn ids are "reg-right" and "StartRight".
        if (WorldMapManager.Instance.GetBool("forceOldKuda", false) && regionName == "Kuda") {
            regionName = "#Kuda";
        }
        if (regionName.StartsWith("#")) {
            WorldMapManager.Instance.LoadRegion(regionName, "reg-right");
        } else {
            WorldMapManager.Instance.LoadRegion(regionName, "StartRight");
        }
        Hide();
    }

    public void EnterCity(City city) {
        AudioManager.Instance.Click();
        // City regions are always loaded under the "#"-prefixed name.
        WorldMapManager.Instance.LoadRegion("#" + city.regionName, city.RegionPosition);
        Hide();
    }

    public void Show(WorldMapRegion region) {
        if (WorldMapManager.Instance.LoadingRegion) return;
        // Pressing the region that is already open closes the popup instead of reopening it.
        if (Region == region && showing) {
            Hide(region);
            return;
        }
        AudioManager.Instance.Click();
        Region = region;

        leftRight.gameObject.SetActive(region.entranceType == WorldMapRegion.EntranceType.LeftRigth);
        unique.gameObject.SetActive(region.entranceType != WorldMapRegion.EntranceType.LeftRigth);

        demo.gameObject.SetActive(false);
        cities.gameObject.SetActive(false);


        City[] cityArr = CityManager.Instance.GetCitiesByNation(WorldMapManager.Instance.PlayerNation);

        for (int i = 0; i < cityArr.Length; i++) {
            // A city with regionName "Kuda" matches a region named "#Kuda". Only the first match
            // is used.
            if ("#" + cityArr[i].regionName == region.region.regionName) {
                // The loop index is copied so the lambda captures a fixed value, not the changing
                // i.
                int index = i;
                cityName.text = cityArr[i].cityName;
                // Old listeners are cleared so earlier Show calls don't stack extra EnterCity
                // handlers.
                enterCityButton.onClick.RemoveAllListeners();
                enterCityButton.onClick.AddListener(() => {EnterCity(cityArr[index]);});
                cities.gameObject.SetActive(true);
                break;
            }
        }

        WorldMapManager.Instance.cam.regionTarget = region;

        StartCoroutine(DoShow());
    }

    bool showing;
    IEnumerator DoShow() {
        // If the popup is already open, "Open" is cleared for one frame so the Animator sees a
        // false-to-true change and plays the opening again.
        if (showing) {
            anim.SetBool("Open", false);
            yield return null;
        }

        anim.SetBool("Open", true);
        showing = true;
    }

    public void Hide (WorldMapRegion region) {
        if (Region == region) {
            Hide();
        }
    }

    public void Hide() {
        // Does nothing when no region has been assigned yet.
        if (Region) {
            WorldMapManager.Instance.cam.regionTarget = null;
            showing = false;
            anim.SetBool("Open", false);
        }
    }

    void SetPosition(Vector3 position) {
        // Viewport coordinates run from 0 to 1 and are scaled by the canvas size. For example,
        // (0.5, 0.25) on a 1920x1080 canvas gives (960, 270).
        Vector3 pos = Utils.CamMain.WorldToViewportPoint(position);
        pos.x *= (WorldMapManager.Instance.canvas.transform as RectTransform).sizeDelta.x;
        pos.y *= (WorldMapManager.Instance.canvas.transform as RectTransform).sizeDelta.y;
        (transform as RectTransform).anchoredPosition = pos;
    }
}
