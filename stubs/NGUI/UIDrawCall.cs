// Stand-in for NGUI's UIDrawCall: one batch of a panel's widgets. Nothing is rendered, so it is only the identity that
// UIPanel hands to the widgets it holds.
public class UIDrawCall
{
}
