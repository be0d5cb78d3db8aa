/// <summary>
/// Indexes FXManager.m_fxProtos, so the order must match that array.
/// </summary>
public enum FXID
{
    RippleTrail,
    Focus,
    Splash,
    Ripple
}
