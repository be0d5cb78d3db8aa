/// <summary>
/// Indexes AudioManager.m_soundProtos, so the order must match that array.
/// </summary>
public enum SoundID
{
    None = -1,
    Pick,
    Drop,
    Coin,
    Drown,
    RippleTrail,
    SeagulCall,
    SteamBurst
}
