using Photon.Pun;
using UnityEngine;

namespace HandPhysicsExtenstions
{
    public class AttachedObject : MonoBehaviour
    {
		public ObjectDetached OnObjectDetached { get; set; }
		public HandPhysicsController Controller { get; private set; }
		public FixedJoint Joint { get; private set; }

		public HandPhysicsStandaloneInput handInput;
		private float damage;
		public PlayerController playerController;

		private bool kick;
		private float time;
		public float intervalKick = 0.3f;
		private float timeTransfered;
		public float force = 1f;
		private Vector3 hitPoint;
		private Vector3 direction;
		private Quaternion rot;
		private float curDamage;
		private Tree tree;
		private BuildingResource buildingResource;
		private BuildingResourceInstalled buildingResourceInstalled;
		private Animal animal;

		private Rigidbody _rigidbody;
		public Rigidbody Rigidbody
		{
			get
			{
				if (_rigidbody == null)
					_rigidbody = GetComponent<Rigidbody>();
				return _rigidbody;
			}
		}
		private PhotonView photonView;
		private bool changed;
		public Transform[] childs;
		public int[] layers;
		public int curLayer;
		private void Start()
		{
			// The root's own layer is kept apart because Detach restores it separately from the
			// child loop.
			curLayer = gameObject.layer; //поменять слои частей на те слои что до взаимодействия с предметом
			// GetComponentsInChildren includes this object itself, so childs[0] is the root.
			childs = gameObject.GetComponentsInChildren<Transform>();
			if (gameObject.layer == 23)//если предмет помещен в хранилище
			{
				GetComponent<PhotonView>().RPC("Activation", RpcTarget.All, 0);
			}
			// layers[i] holds the original layer of childs[i]; Detach relies on the same order to
			// put each layer back.
			layers = new int[childs.Length];
			int index = 0;
			foreach (var child in childs)
			{
				layers[index] = child.gameObject.layer;
				child.gameObject.layer = 12; //слой что пересекает все остальные и используется для рук
				index++;
			}

            gameObject.layer = 12; //слой что пересекает все остальные и используется для рук


			//Проверка для объектов, палок, что принадлежат животным, но при этом отсоеденены от них
			//Проблема в том, что Transform Photon View для объектов не перемещается, из-за того что они производят фиксацию если другой игрок их схватит, что будет перемещать вместе с ними основной объект
			if (tag == "WoodStickAnimal" && transform.childCount > 1)
			{
				var views = GetComponentsInChildren<PhotonView>();

				foreach (var view in views)
				{
					if (!view.IsMine)
					{
						Debug.Log(view.OwnerActorNr);
						view.RequestOwnership();
					}
				}
			}


		}

		//Если игрок двигается, деактивируем все вещи которые держимв руках, чтобы предотвратить их удаление во время взаимодействия
		//С предметам
		void LateUpdate()
		{
			// The changed flag makes each branch run once per change in movement, not every frame.
			// Until the player first moves, the break force set in Attach stays in effect.
			if (playerController.moving && !changed)
			{
				// While moving, the joint breaks at a tenth of the stationary force (5000 against
				// 50000).
				Joint.breakForce = 5000f;
				Joint.breakTorque = 5000f;
				gameObject.layer = 17; //слой для рук и предметов которые взаимодейсвтуют с ними
				foreach (var child in childs)
				{
					if (child != null)
					{
						child.gameObject.layer = 17; //слой для рук и предметов которые взаимодейсвтуют с ними
					}

				}
				changed = true;
			}
			else if (!playerController.moving && changed)
			{
				Joint.breakForce = 50000;
				Joint.breakTorque = 50000;
				gameObject.layer = 12; //слой что пересекает все остальные и используется для рук
				foreach (var child in childs)
				{
					if (child != null)
					{
						child.gameObject.layer = 12; //слой что пересекает все остальные и используется для рук
					}

				}
				changed = false;
			}

			// The getter looks the component up again while it is null, so a destroyed Rigidbody
			// is caught here and the object is released.
			if (Rigidbody == null)
			{
				Detach();
			}
		}


		void Update()
		{

			if (kick)
			{
				time += Time.deltaTime;
				// After a hit, further collisions are ignored until intervalKick has passed (0.3 s
				// by default).
				if (time > intervalKick)
				{
					kick = false;
					time = 0;
				}

			}


			if (hitPoint != Vector3.zero)
				Debug.DrawRay(hitPoint, direction, Color.red);

			// This timer is never reset. One second after attaching, the ownership request has had
			// time to go through, and from then on losing ownership releases the object.
			timeTransfered += Time.deltaTime;
			if (timeTransfered > 1 && photonView != null && !photonView.IsMine)
			{
				Detach();
			}

		}
		private void OnCollisionEnter(Collision hit)
		{
			// kick is set before any early return, so a blocked hit still starts the cooldown.
			if (hit.relativeVelocity.magnitude > 1 && !kick && handInput.ControlsEnabled) //если при столкновении скорость предмета была выше 1, не было столкновения недавно и управление было включено
			{
				// This is the default for tags not listed below. Negative values are damage.
				damage = -4f;
				hitPoint = hit.contacts[0].point;
				direction = -hit.contacts[0].normal;
				rot = Quaternion.FromToRotation(hitPoint, direction);
				kick = true;
				var dmgParams = new string[2];
				dmgParams[0] = "";
				if (hit.gameObject.layer == 9)//Если удар пришелся по человеку
				{
					var player = hit.gameObject.GetComponentInParent<PlayerController>();
					if (player != null)
					{
						// This return ends the whole handler for this hit, so none of the later
						// checks run.
						if (player.isMine) return;

						if (player.dead) return;
						var hitPos = hitPoint - transform.position;

						var rigid = hit.rigidbody;
						var index = System.Array.IndexOf(player.bones, rigid);

						if (tag == "Stone")
						{
							damage = -10f;
						}
						if (tag == "WoodStick")
						{
							damage = -15f;
						}
						curDamage = damage;

						dmgParams[0] = "Damage Human";

						if (hit.gameObject.name == "CC_Base_Head")
						{
							// A head hit doubles the damage: WoodStick -15 becomes -30, Stone -10
							// becomes -20, and the default -4 becomes -8.
							curDamage *= 2f;
							dmgParams[0] += " Head";
						}

						if (!player.isMine)
						player.photonView.RPC("DamageCollision", RpcTarget.All, hitPos, hitPoint, index, force, curDamage);//оглушает при ударе предметом
						
						dmgParams[1] = curDamage.ToString();
					}
				}

				//Zombie
				if (hit.transform.gameObject.layer == 20)//Если удар пришелся по зомби
				{
					var zombieController = hit.collider.gameObject.GetComponentInParent<Zombie>();
					if (zombieController.dead) return;
					var hitPos = hitPoint - transform.position;
					var rigid = hit.rigidbody;
					var index = System.Array.IndexOf(zombieController.bones, rigid);
					curDamage = -5f;
					
					if (hit.gameObject.name == "Head_M")
					{
						// A zombie head hit replaces the -5 body damage with -50. The attacker's
						// ViewID is sent with it.
						curDamage = -50f;
					}
					zombieController.photonView.RPC("DamageCollision", RpcTarget.All, hitPos, hitPoint, index, force, curDamage, playerController.photonView.ViewID);
				}

				if (hit.gameObject.tag == "Wood")//Проверка на то, что предмет столкнулся с объектом под тегом Wood
				{
					if (tag == "Stone")
					{
						damage = -15f;
					}

					if (tag == "WoodStick")
					{
						damage = -5;
					}

                    Damage damageObject = hit.gameObject.GetComponent<Damage>();
                    if (damageObject && damage != 0)
                    {
                        damageObject.Damaging(damage);
                    }
                    if (damageObject) dmgParams[0] = damageObject.displayName;
                    dmgParams[1] = damage.ToString();

					PhotonNetwork.Instantiate("SoundHitWood", hitPoint, rot, 0);
				}

				if(hit.gameObject.layer == 13)
				{
                    animal = hit.gameObject.GetComponentInParent<Animal>();
                    DamageAnimal(hit.gameObject, animal, true);
					dmgParams[0] = "Damage Animal";
				}

				//Проверка на то, что предмет столкнулся с объектом под тегом Animal
				if (hit.gameObject.tag == "Animal")
				{
					animal = hit.gameObject.GetComponent<Animal>();
					
					DamageAnimal(hit.gameObject, animal, false);
					dmgParams[1] = damage.ToString();
					dmgParams[0] = "Damage Animal";
					
					AnimalController ac = hit.gameObject.GetComponent<AnimalController>();
					if(ac != null)
					{
						ac.photonView.RPC("Target", RpcTarget.All, playerController.photonView.ViewID, (int)AnimalController.TypeTarget.Player);
                    }
				}

                if (tag == "WoodStickAnimal")
                {
                    photonView.RPC("DetachHitObject", RpcTarget.All);
					dmgParams[0] = "Detach The Stick";
                }

                if (tag == "WoodStick")
                {
                    // rotation.x and rotation.z are quaternion components, not angles. Keeping
                    // each under 0.2 limits the tilt on that axis to about 23 degrees.
                    if (hit.gameObject.layer == LayerMask.NameToLayer("Ground")
                        && Mathf.Abs(gameObject.transform.rotation.x) < 0.2f
                        && Mathf.Abs(gameObject.transform.rotation.z) < 0.2f)
                    {
						// Detach runs before the RPC so the stick leaves the hand joint before it
						// is fixed in the ground.
						Detach();
                        photonView.RPC("AttachedInGround", RpcTarget.All, true);
                    }
                }

                if (hit.gameObject.tag == "BuildRes" || hit.gameObject.tag == "WoodStick")//Проверка на то, что предмет столкнулся с объектом под тегом BuildRes или WoodStick
                {
					Debug.Log("Удар по WoodStick");
                    if (tag == "Stone")
                    {
                        damage = -100f;
                        buildingResource = hit.gameObject.GetComponent<BuildingResource>();
                        if (buildingResource)//Если на коллайдере объекта есть компонент BuildingResource
                        {
                            hitPoint = transform.position;
                            buildingResource.Installing(damage, transform.position, direction);
                        }
                    }
                }
                if (hit.gameObject.tag == "BuildResInstalled" && hit.transform.childCount < 3)//Проверка на то, что предмет столкнулся с установленной постройкой
                {
                    if (tag == "Stone")
                    {
                        damage = -10f;
                    }

                    if (tag == "WoodStick")
                    {
                        damage = -5f;
                    }
                    buildingResourceInstalled = hit.gameObject.GetComponent<BuildingResourceInstalled>();
                    buildingResourceInstalled.Damage(damage);
                    dmgParams[0] = "Damage Builds";
                    dmgParams[1] = damage.ToString();
                }

                if (tag == "Stone" && hit.gameObject.tag == "Stone")//Проверка на то, что предметом, отвечающим за урон является предмет под тегом Stone и был ударен предмет под тем же тегом
				{
					dmgParams[0] = "Strike Sparks";
					dmgParams[1] = damage.ToString();
					PhotonNetwork.Instantiate("Spark", hitPoint, rot, 0);
				}

                // The torch's SetTorch gets this bone's ViewID.
                if (tag == "AnimalBone" && hit.gameObject.tag == "Fat")
				{
					//Чтобы получить огонь мы задеваем отдых которым является жир зомби, который используется как факел
					dmgParams[0] = "Craft Torch";
					dmgParams[1] = "";
					hit.gameObject.GetComponent<PhotonView>().RPC("DestroyObject", RpcTarget.All);
					PhotonNetwork.Instantiate("Torch", transform.position,
						transform.rotation, 0).GetComponent<PhotonView>().RPC("SetTorch", RpcTarget.All,
						GetComponent<PhotonView>().ViewID);
				}

				//Если попали в замок двери
				if (hit.gameObject.tag == "Lock")
				{
					hit.gameObject.GetComponent<PhotonView>().RPC("ApplyDamage", RpcTarget.All, -100f);
					Debug.Log("Lock Hit");
				}
			}
		}

		void DamageAnimal(GameObject hit, Animal animal, bool ragdoll)
		{
            PhotonView photonViewAnimal = hit.GetComponent<PhotonView>();
            if (tag == "Stone")
			{
				damage = -15f;
            }

			if(tag == "WoodStick")
			{
				damage = -25f;

				//Проверка при условии что животное не ragdoll, hp выше 0, не был использован ragdoll, и предмет не был установлен в горизонтально
				//Все данные проверки предотвращают установление палки в животное при определённых условиях
				if (animal.ragdoll == null && animal.health >= -74f
					&& !ragdoll 
					&& Mathf.Abs(gameObject.transform.rotation.x) < 0.9f 
					&& Mathf.Abs(gameObject.transform.rotation.z) < 0.9f)
				{
                    photonView.RPC("AttachHitObject", RpcTarget.All, photonViewAnimal.ViewID);

                    hit.GetComponent<RequestOwnershipObject>().SetOwner(playerController.trigger);
                }
            }
            // This overwrites the tag-based value, so every animal hit sends -50.
            damage = -50f;
            photonViewAnimal.RPC("Damage", RpcTarget.All, damage);
			PhotonNetwork.Instantiate("SoundHitAnimal", hitPoint, Quaternion.identity, 0);
			
		}

		public void Attach(HandPhysicsController controller, ObjectDetached onObjectDetached)
		{
			this.Controller = controller;
			Joint = gameObject.AddComponent<FixedJoint>();
			Joint.connectedBody = this.Controller.Parts.Wrist.Rigidbody;
			Joint.breakForce = this.Controller.Fingers.ForceToDetachObject;
			OnObjectDetached = onObjectDetached;
			photonView = GetComponent<PhotonView>();
			if (photonView != null)
            {                
                // An object whose ownership cannot be transferred is released at once.
                if (photonView.OwnershipTransfer == OwnershipOption.Fixed) Detach();
				
				if (!photonView.IsMine)
					photonView.RequestOwnership();
			}
        }

		bool detaching;
		public void Detach()
		{
			// This flag must be set before Destroy. Destroying this component triggers OnDisable,
			// and the flag stops that from firing OnObjectDetached for a deliberate release.
			detaching = true;
			print("Detach");
			
			gameObject.layer = curLayer;
			var index = 0;
			foreach (var child in childs)
			{
				if (child != null)
				{
					child.gameObject.layer = layers[index];
				}
				// The index advances even for destroyed children so that layers stays aligned with
				// childs.
				index++;
			}
		
			Destroy(Joint);
			Destroy(this);
		}

		/// <summary>
		/// Unity calls this when the joint exceeds breakForce or breakTorque. The hand is notified
		/// only if the break was not caused by Detach.
		/// </summary>
		private void OnJointBreak(float breakForce)
		{
			if(OnObjectDetached != null && !detaching)
			{
				OnObjectDetached.Invoke();
			}
		}

		private void OnDisable()
		{
			if (OnObjectDetached != null && !detaching)
			{
				OnObjectDetached.Invoke();
			}
		}
    }
}
