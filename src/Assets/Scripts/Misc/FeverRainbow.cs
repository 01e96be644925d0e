using UnityEngine;
using System.Collections;

public class FeverRainbow : MonoBehaviour
{
	public float radius;        // radius of the arc
	public float thickness;     // thickness of the arc
	public int   numQuads;      // number of quad segments used to build the arc
	public float animationSpeed;    // speed of the color changing
	public float rotationTime;  // time it takes for the rainbow to rotate into place
	public float showStarsTime; // delay between beginning the animation and showing the star score

	// necessary for meshes to actually have their materials drawn after they unload
	public Mesh rainbowMesh;
	public GameObject rainbowObject;    // the gameObject that holds the rainbow mesh

	public GameObject sparkleEffectPrefab;
	public Vector3 sparkleOffset;

	private Vector2 _textureOffset;

	void Start()
	{
		// reset the position of the rainbow to match this parents position
		Vector3 localPosition = transform.localPosition;
		// Only x is zeroed; y and z keep their scene values.
		localPosition.x = 0;
		transform.localPosition = localPosition;

		// construct the mesh used to render the rainbow
		BuildMesh();

		// Hidden once the mesh exists; Activate shows it.
		gameObject.SetActive(false);
	}

	public void Activate()
	{
		gameObject.SetActive(true);
		DoRotationTween();
	}

	void BuildMesh()
	{
		// this is the center of rotation
		Vector3 center = rainbowObject.transform.position;

		Vector2 v1 = Vector2.zero;
		Vector2 v2 = new Vector2(0f, 1f);

		// An assigned mesh is kept; otherwise a half-circle arc from π to 0 is built.
		if (rainbowMesh == null)
		{
			rainbowMesh = MeshUtil.CreateCircularCurveMesh(Mathf.PI, 0, (Vector2)center, radius, thickness, rainbowObject, numQuads, v1, v2);
			MeshUtil.ReplaceMesh(rainbowObject, rainbowMesh);
		}
	}

	private void DoRotationTween()
	{
		Managers.effectManager.PlayParticleEffect(sparkleEffectPrefab, rainbowObject.transform.position + sparkleOffset, null, rainbowObject.transform);
		Managers.soundManager.PlayFeverRainbowAnimation();

		// Starts turned −140° about z and tweens back to zero over rotationTime.
		rainbowObject.transform.Rotate(0, 0, -140);
		Hashtable tweenProps = new Hashtable();

		tweenProps.Add("rotation", Vector3.zero);
		tweenProps.Add("time", rotationTime);

		iTween.RotateTo(rainbowObject, tweenProps);

		// The stars callback is timed by showStarsTime, independently of the rotation tween.
		this.InvokeAsync(showStarsTime, Managers.feverManager.OnFeverRainbowReadyForStars);
	}

	void Update()
	{
		_textureOffset.x += animationSpeed * Time.deltaTime;

		// Wraps the offset back below 1 so it doesn't grow without bound; this assumes one frame's
		// step is under 1.
		if (_textureOffset.x > 1f)
		{
			_textureOffset.x -= 1f;
		}

		// Reading renderer.material gives this renderer its own material instance.
		rainbowObject.renderer.material.mainTextureOffset = _textureOffset;
	}
}
