/*
 * A pickup that spins and bobs; on contact with a vehicle during play it adds score, energy or
 * truck meter, shows feedback and hides itself. The truck messages sink BIGTRUCK pickups by 50
 * units while the truck runs, and the player-AI flag blocks pickups unless the truck is active.
 */
using UnityEngine;
using DALTETEC.Math;

public class Bonus : MonoBehaviour {

    public enum BonusType { MONEY, ENERGY, BIGTRUCK };
    public BonusType bonusType;
    
    protected Transform bonusTransform = null;
    protected Vector3 startPos;
    protected bool _aiEnabled = false;
    protected bool _bigTruckActivated = false;

    private void OnTriggerEnter(Collider other)
    {
        // While the AI flag is set, pickups pass only if the truck is active.
        if (_aiEnabled && !_bigTruckActivated)
            return;

        VehiclePhysics vp = other.gameObject.GetComponent<VehiclePhysics>();       
        if(vp!=null && Gameplay.Instance.Status == Gameplay.GameplayStatus.PLAY)
        {
            if (bonusType == BonusType.MONEY)
            {
				Gameplay.Instance.Score += 100;
                FlyierController flyier = LH3Camera.Instance.gameObject.GetComponent<FlyierController>();
                FlyierController.Flyier fButt = flyier.CreateFlyier("100", "myriad_big", Screen.width * 0.5f, Screen.height * 0.5f, new Color(1.0f, 0.68235294117647054f, 0.0f, 1.0f), TimeManager.Instance.MasterSource.TotalTime, 2.0f);
                fButt.SetupFlyierBehaviour(FlyierController.Flyier.FlyierBehaviour.MOVE);
                LH3Sounds.Instance.PlayBonMoney();
            }
            else if (bonusType == BonusType.ENERGY)
            {
                Health vehicleHealth = other.gameObject.GetComponent<Health>();
                // Energy rises by 50 and caps at 100, so 70 becomes 100.
                float newEnergy = vehicleHealth.Energy + 50.0f;
                if (newEnergy > 100.0f)
                    newEnergy = 100.0f;
                vehicleHealth.Energy = newEnergy;

                // Morph is the square root of half the missing energy fraction: energy 60 gives t
                // 0.2 and a morph of about 0.447; a t of 0.01 or less, as at energy 98, gives 0.
                float t = (100.0f - vehicleHealth.Energy) * 0.01f * 0.5f;
                other.transform.parent.gameObject.BroadcastMessage("SetMorph", t > 0.01f ? Mathf.Sqrt(t) : 0.0f, SendMessageOptions.DontRequireReceiver);

                FlyierController flyier = LH3Camera.Instance.gameObject.GetComponent<FlyierController>();
                FlyierController.Flyier fButt = flyier.CreateFlyier("{ingame_health_restored}", "myriad_big", Screen.width * 0.5f, Screen.height * 0.5f, new Color(1.0f, 0.68235294117647054f, 0.0f, 1.0f), TimeManager.Instance.MasterSource.TotalTime, 2.0f);
                fButt.SetupFlyierBehaviour(FlyierController.Flyier.FlyierBehaviour.FIXED1);
                LH3Sounds.Instance.PlayBonEnergy();
            }
            else if (bonusType == BonusType.BIGTRUCK)
            {
                Gameplay.Instance.BigBrotherValue += 50;
                LH3Sounds.Instance.PlayBonTruck();
            }

            // Each pickup fires once and stays hidden, with its children, afterward.
            gameObject.SetActiveRecursively(false);
        }
    }

    void Awake()
    {
         // The last child whose name starts with bon_ wins; Update needs one to exist.
         foreach (Transform child in transform)
         {
             if (child.name.StartsWith("bon_"))
             { 
                bonusTransform = child;
                startPos = bonusTransform.position;
             }
         }
    }

	// Update is called once per frame
	void Update () {
        // Spins 90 degrees per second and bobs between 0 and 1 above startPos with a period of 2π
        // seconds.
        bonusTransform.rotation *= Quaternion.AngleAxis(TimeManager.Instance.MasterSource.DeltaTime * 90.0f,  Vector3.up);
        bonusTransform.position = startPos + new Vector3(0, (1 + Mathf.Sin(TimeManager.Instance.MasterSource.TotalTime)) * 0.5f, 0);           
	}

    public void IsPlayerAiEnabled(bool flag) {
        _aiEnabled = flag;
    }

    /// <summary>
    /// The flag checks here and in BigTruckDeactivated make repeated messages move startPos only
    /// once in each direction.
    /// </summary>
    public void BigTruckActivated() {
        Debug.Log("BigTruckActivated");
        if (bonusType == BonusType.BIGTRUCK && !_bigTruckActivated) {
            startPos -= Vector3.up * 50.0f;
        }
        _bigTruckActivated = true;
    }

    public void BigTruckDeactivated() {
        Debug.Log("BigTruckDeactivated");
        if (bonusType == BonusType.BIGTRUCK && _bigTruckActivated) {
            startPos += Vector3.up * 50.0f;
        }
        _bigTruckActivated = false;
    }
}
