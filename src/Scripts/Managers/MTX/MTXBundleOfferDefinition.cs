/*
 * One step of a point-of-loss offer flow: the bundle offered once lifetime losses reach
 * numberOfLosses.
 */
using UnityEngine;


public class MTXBundleOfferDefinition
{
	public int				numberOfLosses;
	public string			bundleID;
}
