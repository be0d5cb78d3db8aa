/*
 * Drives a pickable world item: non-wood items spin in place, wood is carried on the picker's
 * spine, and treasure goes straight into the player's inventory. Thrown items switch to rigidbody
 * physics. Once settled, they go back to static colliders and re-register their position with
 * ItemsManager; items that fall below the map are consumed instead. Menu items use a custom
 * half-tilted gravity and never settle.
 */
using UnityEngine;

public class Item : MonoBehaviour
{
	public ItemType m_type;
	[System.NonSerialized]
	public bool m_inMenu;

	private float m_pickupTime = 1f;
	private float m_workPickupTimer;
	private Player m_currentUser;

	private bool m_physicsEnabled;
	private Rigidbody m_rigidbody;
	private float m_physTimer;
	private bool m_fallingDownwards;
	[System.NonSerialized]
	public float m_gravityScale = 1f;

	public bool IsBeingCarried { get { return m_currentUser != null; } }

	void Start()
	{
		// Menu items point their forward axis back toward the camera with world up, while world
		// items get a random yaw.
		if (m_inMenu)
		{
			transform.forward = -Camera.main.transform.forward;
			transform.up = Vector3.up;
		}
		else
		{
			transform.rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
		}
	}

	void Update()
	{
		if (m_type != ItemType.Wood)
		{
			if (!IsBeingCarried && !m_inMenu)
			{
				// Spins at 40 degrees per second while lying free.
				GetComponent<Transform>().Rotate(0, 40f * Time.deltaTime, 0);
			}
		}

		if (m_physicsEnabled)
		{
			UpdatePhysics();
		}
	}

	void FixedUpdate()
	{
		if (m_inMenu)
		{
			// The pull points halfway between world down and the item's own down and is scaled by
			// m_gravityScale, since rigidbody gravity is off for menu items.
			Vector3 down = Vector3.Lerp(-Vector3.up, -transform.up, 0.5f);
			m_rigidbody.AddForce(down * m_gravityScale, ForceMode.Acceleration);
		}
	}

	public void Despawn()
	{
		if (!m_inMenu)
		{
			ItemsManager.instance.OnRemoveItemFromPos(transform.position);
		}
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Returns true when the item stays with the player (wood) and false when it is consumed
	/// (treasure); in both cases its spawner slot is released first.
	/// </summary>
	public bool OnPickup(Player player)
	{
		m_currentUser = player;
		if (m_type == ItemType.Wood)
		{
			ItemsManager.instance.OnRemoveItemFromPos(transform.position);
			transform.parent = Utils.FindChild(player.transform, "Spine");
			transform.localPosition = new Vector3(0, 0, -0.3f);
			transform.localRotation = Quaternion.identity;
			GetComponent<Collider>().enabled = false;
			AudioManager.instance.PlaySound(SoundID.Pick);

			m_workPickupTimer = 0f;
			return true;
		}

		ItemsManager.instance.OnRemoveItemFromPos(transform.position);
		ItemsManager.instance.ConsumeItem(this);
		AudioManager.instance.PlaySound(SoundID.Coin);

		var profile = Game.instance.GetPlayerProfile(player.m_id);
		// The inventory is indexed by the item type's integer value.
		profile.m_inventory[(int)m_type]++;

		return false;
	}

	public void OnDrop(Player player)
	{
		m_currentUser = null;
		transform.parent = Game.instance.m_sceneAccess.Find("Items").transform;
		transform.position = player.transform.position;
		transform.rotation = Quaternion.identity;
		GetComponent<Collider>().enabled = true;
		AudioManager.instance.PlaySound(SoundID.Drop);
	}

	/// <summary>
	/// Call once per frame while the pickup is held. It returns true once m_pickupTime (1 second)
	/// has built up, and the timer is clamped so GetProgression tops out at 1.
	/// </summary>
	public bool WorkPickup()
	{
		m_workPickupTimer += Time.deltaTime;
		if (m_workPickupTimer >= m_pickupTime)
		{
			m_workPickupTimer = m_pickupTime;
			return true;
		}
		return false;
	}

	public void CancelPickup()
	{
		m_workPickupTimer = 0f;
	}

	public float GetProgression()
	{
		return m_workPickupTimer / m_pickupTime;
	}
	
	public void ThrowUp(Vector3 vel)
	{
		EnablePhysics(true);
		m_rigidbody.velocity = vel;
		m_fallingDownwards = false;
	}
	
	private void EnablePhysics(bool enable)
	{
		if (enable)
		{
			m_physicsEnabled = true;
			m_rigidbody = gameObject.GetComponent<Rigidbody>();
			if (!m_rigidbody)
			{
				m_rigidbody = gameObject.AddComponent<Rigidbody>();
			}
			
			// Switching to physics swaps the box collider for the sphere collider;
			// EnablePhysics(false) swaps them back and removes the rigidbody.
			m_rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
			gameObject.layer = LayerMask.NameToLayer(m_inMenu ? "Default" : "ItemsPhysics");

			gameObject.GetComponent<BoxCollider>().enabled = false;
			SphereCollider col = gameObject.GetComponent<SphereCollider>();
			col.enabled = true;

			if (m_inMenu)
			{
				col.radius = 0.25f;
				m_rigidbody.useGravity = false;
			}
			m_physTimer = 0f;
		}
		else
		{
			m_physicsEnabled = false;
			Destroy(m_rigidbody);
			m_rigidbody = null;
			gameObject.layer = LayerMask.NameToLayer("Items");
			
			gameObject.GetComponent<SphereCollider>().enabled = false;
			gameObject.GetComponent<BoxCollider>().enabled = true;
		}
	}
	
	private void UpdatePhysics()
	{
		if (m_inMenu)
		{
			return;
		}
		// After more than 0.1 seconds of settled falling, the item freezes again and re-registers
		// with the nearest spawner.
		if (m_physTimer > 0.1f)
		{
			EnablePhysics(false);
			ItemsManager.instance.OnAddItemAtPos(transform.position);
			return;
		}
		
		float speedY = m_rigidbody.velocity.y;

		// Settling is only measured after the upward part of a throw. Once vertical speed drops to
		// zero or below, time builds up while speed stays above -0.01 and resets whenever the item
		// is still dropping.
		if (m_fallingDownwards)
		{
			if (speedY > -0.01f)
			{
				m_physTimer += Time.deltaTime;
			}
			else
			{
				m_physTimer = 0f;
			}
			
			if (transform.position.y < -11f)
			{
				OnFallOutOfMap();
				return;
			}
		}
		else if (speedY <= 0f)
		{
			m_fallingDownwards = true;
		}
	}

	private void OnFallOutOfMap()
	{
		if (m_type == ItemType.Diamond)
		{
			// Keeps the manager's separate diamond tally in step, since CountTreasures does not
			// count diamonds.
			ItemsManager.instance.m_diamondsCount--;
		}
		ItemsManager.instance.ConsumeItem(this);
	}

	/// <summary>
	/// Score value per type: wood 0, silver 1, gold 3, diamond 10, and 0 for anything else.
	/// </summary>
	public static int GetItemTypeValue(ItemType type)
	{
		switch (type)
		{
			case ItemType.Wood: return 0;
			case ItemType.Silver: return 1;
			case ItemType.Gold: return 3;
			case ItemType.Diamond: return 10;
			default: return 0;
		}
	}

	public static string GetItemTypeName(ItemType type)
	{
		switch (type)
		{
			case ItemType.Wood: return "wood";
			case ItemType.Silver: return "silver";
			case ItemType.Gold: return "gold";
			case ItemType.Diamond: return "diamond";
			default: return "?";
		}
	}
}
