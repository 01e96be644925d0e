/*
 * Creates extra shooters from shooterPrefab through the spawned shooter root on activation and at
 * each shot setup while the power is active or newly activated, and destroys them at any other
 * shot setup and on deactivation.
 */
using UnityEngine;

public class SpawnShooters : MasterPower {
    public GameObject shooterPrefab;
        
    public override void ActivationSetup(Peg activatingPeg, PhysShape activatingCollider) {
        Managers.objectRegistry.spawnedShooterRoot.CreateShooters(this.shooterPrefab);
    }
    
    public override void OnShotSetup() {
        base.OnShotSetup();
        UpdateShooters();
    }
    
    public override void DeactivatePower() {
        base.DeactivatePower();
        Managers.objectRegistry.spawnedShooterRoot.DestroyShooters();
    }
    
    private void UpdateShooters() {
        if (this._activeDuringThisShot || this._wasNewlyActivatedDuringThisShot) {
            Managers.objectRegistry.spawnedShooterRoot.CreateShooters(this.shooterPrefab);
        } else {
            Managers.objectRegistry.spawnedShooterRoot.DestroyShooters();
        }
    }
}
