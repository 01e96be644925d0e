/*
 * At start, sends one GameplayButterflies metric carrying a LongString field through the sibling
 * Copernicus component.
 */
using System.Collections;
using UnityEngine;

public class CopernicusTester : MonoBehaviour
{

	void Start()
	{
		Copernicus copernicusTest = GetComponent<Copernicus>();
		Hashtable theMetrics = new Hashtable();
		theMetrics.Add ("LongString", "abcd12345");
		copernicusTest.SendMetric ("GameplayButterflies", theMetrics);
	}

	void Update()
	{
	}
}
