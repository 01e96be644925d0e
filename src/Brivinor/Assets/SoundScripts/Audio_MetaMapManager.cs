/*
 * Drives the meta map's audio. Start switches music to the MetaMap state, records the map root's
 * position and starts the map ambience, which OnDestroy stops. Each frame, Update turns the map
 * root's movement into a speed, limits how much that speed may change, and sends it as the
 * Velocity RTPC. UnlockMetaMapNode pans the unlock sound to the node's x position and plays it
 * there.
 */
using System;
using UnityEngine;

public class Audio_MetaMapManager : MonoBehaviour
{
	GameObject SoundEngine;
	MusicManager musicManager;
	SoundBankManager soundBankManager;

	public GameObject mapRoot;
    private Vector3 _lastMapPosition;
    private float _lastMapVelocity;
    [Range(0f, 10f)]
    public float maxAcceleration = 5f; // maximum force to be provide to the audio system

	void Start()
	{
		SoundEngine = GameObject.FindGameObjectWithTag("SoundEngine");
		
		//Choose music for this scene
		musicManager = SoundEngine.gameObject.GetComponent("MusicManager") as MusicManager;
		musicManager.UpdateMusicState(SoundManager.AudioStates.MetaMap);
		_lastMapPosition = mapRoot.transform.position;
		AkSoundEngine.PostEvent("Play_Map_Ambi", this.gameObject);
	}
	
	void OnDestroy()
	{
		if( SoundEngine != null )
		{
			AkSoundEngine.PostEvent("Stop_Map_Ambi", this.gameObject);
		}
	}

	public void UnlockMetaMapNode( GameObject _node )
	{
		AkSoundEngine.SetRTPCValue( "ObjectPan", _node.transform.position.x );
		AkSoundEngine.PostEvent( "Play_Map_Level_Unlock", _node );
	}

    void Update()
    {
        if( mapRoot == null )
        {
            return;
        }
        float currentSpeed = Vector3.Magnitude( mapRoot.transform.position - this._lastMapPosition ) / Time.deltaTime;
        this._lastMapPosition = mapRoot.transform.position;

        // Example: last speed 2 and current 10 over 0.02 s give an acceleration of 400, above the
        // default 5, so the speed becomes 2 + 5 = 7; the step is maxAcceleration itself, not
        // scaled by deltaTime.
        float acceleration = Mathf.Abs( currentSpeed - this._lastMapVelocity ) / Time.deltaTime;
        if( acceleration > this.maxAcceleration )
        {
            if( (currentSpeed - this._lastMapVelocity) > 0 )
            {
                currentSpeed = this._lastMapVelocity + this.maxAcceleration;
            }
            else
            {
                currentSpeed = this._lastMapVelocity - this.maxAcceleration;
            }
        }

        this._lastMapVelocity = currentSpeed;
        AkSoundEngine.SetRTPCValue( "Velocity", currentSpeed );
    }
}
