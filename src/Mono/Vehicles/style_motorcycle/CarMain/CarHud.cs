using UnityEngine;

//The HUD that a race competitor carries (VehicleManager.CarHudPrefab): it follows the car's hud spawn point
//and shows the icon of the weapon held.
public class CarHud : MonoBehaviour
{
    [HideInInspector]
    public Motorcycle_Controller myController;
    [HideInInspector]
    public GameObject targObject;

    //one icon per Competitor.WeaponType, in the enum's order (weapon_none shows none).
    public GameObject[] weaponIcons = new GameObject[0];

    public void showWeaponIcon(Competitor.WeaponType inWeapon)
    {
        for (int i = 0; i < weaponIcons.Length; i++)
        {
            if (weaponIcons[i] != null)
            {
                weaponIcons[i].SetActive(i == (int)inWeapon && inWeapon != Competitor.WeaponType.weapon_none);
            }
        }
    }

    public void hideWeaponIcons()
    {
        showWeaponIcon(Competitor.WeaponType.weapon_none);
    }

    void LateUpdate()
    {
        if (targObject == null)
        {
            //the car has gone, so has its HUD.
            Destroy(gameObject);
            return;
        }

        transform.position = targObject.transform.position;
    }
}
