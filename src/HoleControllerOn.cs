/*
 * Runs one player's hole in an online match built on FishNet. The owning client waits for the
 * OnlineMode scene, wires up the joystick, camera and UI, and then moves the Rigidbody from
 * joystick input in FixedUpdate while ticking timed boosters. Size, exp and speed are kept on the
 * server: the owner calls ServerRpcs (OnInit, ServerUpSize, ServerClaimExp), which change the
 * server's fields and push the results back through TargetRpcs to the owner and ObserversRpcs to
 * every client. Movement only runs after a TargetRpc sets isGameStarted. Booster lifetimes are
 * measured against the local wall clock from stored start times.
 */
using Cinemachine;
using DG.Tweening;
using Firebase.Crashlytics;
using FishNet.CodeGenerating;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using FishNet.Component.Transforming;

public class HoleControllerOn : NetworkBehaviour
{
    [Header("Move")]
    private FloatingJoystick floatingJoystick;
    private Vector3 beginPos = Vector3.zero;
    private Rigidbody rgHole;

    [Header("Level Upgrade")]
    [SerializeField] private Slider sliderLevel;
    /// <summary>
    /// Row index into GameData.cSVHoleDatas, starting at 0; OnEnable and OnInit reset it, and
    /// ServerUpSize increments it.
    /// </summary>
    [SerializeField] private int m_currentSize;
    /// <summary>
    /// Exp toward the next size; a level-up subtracts the threshold, so any surplus carries over.
    /// </summary>
    public int m_currentExp;

    private Tween tweenSlider;
    [SerializeField] ParticleSystem VFX_Flash;
    [SerializeField] ParticleSystem VFX_AddTime;
    [SerializeField] ParticleSystem VFX_LevelUp;
    [SerializeField] ParticleSystem VFX_BoosterMagnet;
    [SerializeField] ParticleSystem VFX_BoosterFreeze;
    [SerializeField] ParticleSystem VFX_StunByBomb;
    [SerializeField] TextMeshPro txtSize;
    [SerializeField] Image imgSliderStun;
    [SerializeField] LayerMask layerItem;
    [SerializeField] ParticleSystem VFX_EndGame;
    /// <summary>
    /// Horizontal scale taken from the table row, with 0.5 added while the UpSize booster is
    /// active.
    /// </summary>
    public float m_scale;
    public bool isMagnet = false;
    [SerializeField] private Transform tf_Hole;
    /// <summary>
    /// Each booster flag pairs with a wall-clock start time that TimeUntilReset compares against a
    /// fixed duration.
    /// </summary>
    DateTime dateTimeStart_Magnet;
    public bool isUpSize;
    DateTime dateTimeStart_UpSize;
    public bool isIndicator;
    DateTime dateTimeStart_Indicator;
    public bool isFreeze;
    DateTime dateTimeStart_Freeze;
    public bool isFlash;
    DateTime dateTimeStart_Flash;

    [SerializeField] private float m_speed;
    /// <summary>
    /// SmoothDamp time in seconds; larger values make the hole turn toward the joystick direction
    /// more slowly.
    /// </summary>
    public float directionSmoothTime = 0.8f;
    private Vector3 currentDirection = Vector3.zero;
    private Vector3 directionVelocity = Vector3.zero;

    /// <summary>
    /// While true, FixedUpdate skips joystick movement; StunByBomb sets it and clears it after five
    /// seconds.
    /// </summary>
    private bool isStun;
    [SerializeField] private Animator animHoleEating;
    [SerializeField] private Transform TF_Skin;

    [SerializeField] private UIRender uiRender;

    /// <summary>
    /// Gates FixedUpdate entirely; only the TargetRpcs below change it.
    /// </summary>
    private bool isGameStarted = false;

    public void Start()
    {
        StartCoroutine(WaitToGameSceneLoad());

    }

    private IEnumerator WaitToGameSceneLoad()
    {
        // Non-owner copies never run this setup, so their floatingJoystick stays null and
        // FixedUpdate returns early for them, booster ticking included.
        if (!IsOwner)
            yield break;

        // Polls once per frame and logs every frame until the scene is valid and loaded.
        yield return new WaitUntil(() =>
        {
            Scene onlineScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName("OnlineMode");
            bool isLoaded = onlineScene.IsValid() && onlineScene.isLoaded;
            if (!isLoaded)
            {
                Debug.Log($"Waiting for OnlineMode scene to load for client {Owner.ClientId}");
            }
            return isLoaded;
        });

        floatingJoystick = FindFirstObjectByType<FloatingJoystick>();
        if (uiRender == null)
        {
            uiRender = FindFirstObjectByType<UIRender>();
        }

        rgHole = GetComponent<Rigidbody>();
        // Distance moved per physics tick at full stick when nothing else has set a speed.
        if (m_speed == 0)
            m_speed = 0.045f;
        // Only the local owner's hole becomes the camera follow target.
        if (Singleton<CameraController>.Instance != null && Singleton<CameraController>.Instance.GetVirtualCam() != null && Owner.IsLocalClient)
            Singleton<CameraController>.Instance.GetVirtualCam().Follow = transform;

        sliderLevel.value = 0;
        // Unsubscribed in OnStopNetwork, so the handler does not outlive this object's network
        // lifetime.
        NetworkManager.ClientManager.OnClientConnectionState += HandleClientConnectionState;
        // OnInit is a ServerRpc, so this sends a request and the server performs the reset.
        OnInit();
        // Moves the object into OnlineMode so it lives and unloads with that scene.
        UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(gameObject, UnityEngine.SceneManagement.SceneManager.GetSceneByName("OnlineMode"));
        // Only the owner reaches this, so the body stays dynamic only when the owner is also the
        // server; a client-only owner gets a kinematic body that MovePosition drives and
        // collisions do not push.
        if (IsServerInitialized)
        {
            rgHole.isKinematic = false;
        }
        else
        {
            rgHole.isKinematic = true;
        }
    }

    public override void OnStopNetwork()
    {
        base.OnStopNetwork();
        NetworkManager.ClientManager.OnClientConnectionState -= HandleClientConnectionState;
    }

    private void HandleClientConnectionState(FishNet.Transporting.ClientConnectionStateArgs args)
    {
        // When the local client stops, DisConnect clears the score display to 0 : 0.
        if (args.ConnectionState == FishNet.Transporting.LocalConnectionState.Stopped)
        {
            DisConnect();
        }
    }

    private void OnEnable()
    {
        // Runs before Start, so every enable begins unstunned at size row 0 with the end-game
        // effect hidden.
        m_currentSize = 0;
        isStun = false;
        VFX_EndGame.gameObject.SetActive(false);
    }

    /// <summary>
    /// Room key passed to RoomManager.GetRoomById in the server RPCs; ClientUpdateRoomID sets it on
    /// the owner's copy.
    /// </summary>
    public string roomId;

    private void DisConnect()
    {
        if (uiRender)
        {
            uiRender.UpdateScore(0, 0);
        }
    }
    public int m_yourScore;
    public int m_enemyScore;

    public bool isCollisingWithHole = false;
    private Quaternion syncedSkinRotation;
    Quaternion lastSentRotation;
    private void FixedUpdate()
    {
        if (!isGameStarted)
            return;
        if (floatingJoystick == null) return; // Tránh lỗi null

        if (IsOwner && !isStun)
        {
            // Maps the joystick's 2D direction onto the XZ ground plane.
            Vector3 newTargetDirection = new Vector3(floatingJoystick.Direction.x, 0, floatingJoystick.Direction.y);

            // directionVelocity carries SmoothDamp state between ticks, so after the stick is
            // released the direction decays gradually instead of snapping to zero.
            currentDirection = Vector3.SmoothDamp(currentDirection, newTargetDirection,ref directionVelocity,directionSmoothTime);

            if (currentDirection != Vector3.zero)
            {
                Quaternion targetRotation = Quaternion.LookRotation(currentDirection, Vector3.up);
                // Turns at most 360 degrees per second; with a 0.02 s step that is 7.2 degrees per
                // tick.
                TF_Skin.rotation = Quaternion.RotateTowards(TF_Skin.rotation, targetRotation, 360 * Time.fixedDeltaTime);
                {
                    // Chỉ gửi rotation nếu có thay đổi đáng kể (> 1 độ)
                    if (Quaternion.Angle(lastSentRotation, TF_Skin.rotation) > 1f)
                    {
                        lastSentRotation = TF_Skin.rotation; // Cập nhật rotation cuối cùng đã gửi
                        SendSkinRotationServerRpc(TF_Skin.rotation); // Gửi rotation đến server
                    }
                }

                // Step length is the smoothed direction's magnitude times m_speed: at full stick
                // and 0.045, that is 0.045 units per tick, or 2.25 units per second at 50 ticks.
                Vector3 newPos = transform.position + currentDirection * m_speed;
                rgHole.MovePosition(newPos);
            }
        }
        // Called even while stunned, so booster timers keep expiring during a stun.
        CheckBooster();
    }

    /// <summary>
    /// The server relays the rotation to every other connection in the room; the owner has already
    /// rotated its own skin locally.
    /// </summary>
    [ServerRpc]
    void SendSkinRotationServerRpc(Quaternion rotation)
    {
        // Gửi rotation đến tất cả các client khác trong room
        foreach (var player in RoomManager.Instance.GetRoomById(roomId).Players)
        {
            if (player != Owner)
            {
                SendSkinRotationTargetRpc(player, rotation);
            }
        }
    }

    [TargetRpc]
    void SendSkinRotationTargetRpc(NetworkConnection conn, Quaternion rotation)
    {
        TF_Skin.rotation = rotation;
    }

    /// <summary>
    /// Every receiver stores the flag, but only the owner shows the start notification.
    /// </summary>
    [TargetRpc]
    public void TargetSetGameStart(NetworkConnection conn, bool isStarted)
    {
        isGameStarted = isStarted;
        if (IsOwner && isGameStarted)
        {
            uiRender.ShowGameStartNotification();
        }
    }

    [TargetRpc]
    public void ClientStartGame(NetworkConnection ownerConn)
    {
        Debug.Log("GameStart ->true!");
        isGameStarted = true;

        if (uiRender == null)
        {
            uiRender = FindFirstObjectByType<UIRender>();
        }
        if (uiRender)
        {
            uiRender.ShowGameStartNotification();
        }
        var onlineScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName("OnlineMode");
        // Re-running OnInit asks the server to reset exp, size, scale and speed to row 0 at the
        // start of each game.
        if(onlineScene.IsValid() && onlineScene.isLoaded)
        OnInit();
    }

    [TargetRpc]
    public void ClientWaitGame(NetworkConnection ownerConn)
    {
        // Ignored unless this copy is owned and the target connection is its owner.
        if (!IsOwner || ownerConn != Owner)
            return;
        Debug.Log("GameStart ->false!");
        isGameStarted = false;
        if (uiRender == null)
        {
            uiRender = FindFirstObjectByType<UIRender>();
        }
        if (uiRender)
        {
            uiRender.ShowWaitNotification();
        }
    }



    /// <summary>
    /// Runs on the owner with the exp that ClientUpdateExp delivered. For example, exp 12 against a
    /// threshold of 10 calls ServerUpSize, which leaves 2 exp at the next size.
    /// </summary>
    public void CheckSize()
    {
        tweenSlider?.Kill();
        tweenSlider = sliderLevel.DOValue(m_currentExp, 0.3f);
        if (m_currentExp >= Singleton<GameData>.Instance.cSVHoleDatas[m_currentSize].ExpToUpSize)
        {
            ServerUpSize();
        }
    }

    private void CheckUseBoosterSize()
    {
        if (isUpSize)
        {
            // For example, a row scale of 1.5 becomes 2.0 while the booster lasts.
            m_scale = Singleton<GameData>.Instance.cSVHoleDatas[m_currentSize].Scale + 0.5f;
        }
        else
        {
            m_scale = Singleton<GameData>.Instance.cSVHoleDatas[m_currentSize].Scale;
        }
    }

    public void AddTime()
    {
        VFX_AddTime.Clear();
        VFX_AddTime.Play();
    }

    /// <summary>
    /// Ticks each active booster. Durations in seconds are magnet 8, freeze 10, upsize 10,
    /// indicator 15 and flash 15, and the popup slider indices are 2, 3, 0 and 1 for magnet,
    /// freeze, upsize and indicator.
    /// </summary>
    private void CheckBooster()
    {
        if (isMagnet)
        {
            // Pull radius grows with the hole: at scale 2 it is 4 units.
            float radius = 2 * m_scale;
            float speedMovement = 3;
            float desireDistance = 1;

            if (TimeUntilReset(dateTimeStart_Magnet, 8) > TimeSpan.Zero)
            {
                Singleton<MainCanvas>.Instance.popupGameplay.UpdateSlider(2, TimeUntilReset(dateTimeStart_Magnet, 8));
                // Collects item-layer colliders around the hole's position within the radius.
                RaycastHit[] spheres = Physics.SphereCastAll(transform.position, radius, Vector3.forward, 0, layerItem);
                for (int i = 0; i < spheres.Length; i++)
                {
                    var obj = spheres[i].transform;
                    var rg = obj.GetComponent<Rigidbody>();
                    if (rg == null)
                        continue;
                    // Items already within 1 unit of the hole centre are not pulled any further.
                    if (Vector3.Distance(obj.position, tf_Hole.position) <= desireDistance)
                        continue;
                    var dir = (tf_Hole.position - obj.position).normalized;
                    // Drops only a downward pull component and keeps any upward one, then
                    // renormalises so the pull speed stays 3 units per second.
                    if (dir.y < 0)
                    {
                        dir.y = 0;
                    }
                    dir.Normalize();
                    Vector3 newPos = obj.position + dir * speedMovement * Time.fixedDeltaTime;
                    rg.MovePosition(newPos);
                }
            }
            else
            {
                isMagnet = false;
                Singleton<MainCanvas>.Instance.popupGameplay.ListProgressBooster[2].gameObject.SetActive(false);
                VFX_BoosterMagnet.gameObject.SetActive(false);
            }
        }

        if (isFreeze)
        {
            Singleton<MainCanvas>.Instance.popupGameplay.UpdateSlider(3, TimeUntilReset(dateTimeStart_Freeze, 10));
            if (TimeUntilReset(dateTimeStart_Freeze, 10) <= TimeSpan.Zero)
            {
                VFX_BoosterFreeze.gameObject.SetActive(false);
                isFreeze = false;
                foreach (Image item in Singleton<MainCanvas>.Instance.popupGameplay.listImgIce)
                {
                    item.DOFade(0, 0.5f).From(1).OnComplete(() => item.gameObject.SetActive(false));
                }
                Singleton<MainCanvas>.Instance.popupGameplay.ListProgressBooster[3].gameObject.SetActive(false);
                // Booster_Freeze turned off the game countdown; it is restored and resumed here
                // when the freeze ends.
                Singleton<GameController>.Instance.isCountingTime = true;
                Singleton<GameController>.Instance.OnResume();
            }
        }

        if (isUpSize)
        {
            Singleton<MainCanvas>.Instance.popupGameplay.UpdateSlider(0, TimeUntilReset(dateTimeStart_UpSize, 10));
            if (TimeUntilReset(dateTimeStart_UpSize, 10) <= TimeSpan.Zero)
            {
                isUpSize = false;
                // With isUpSize now false, the scale reverts to the plain table value before the
                // 1.5 s shrink and camera update.
                CheckUseBoosterSize();
                transform.DOScale(new Vector3(m_scale, 1, m_scale), 1.5f);
                Singleton<CameraController>.Instance.SetOrthorSizeCamera(m_scale);
                Singleton<MainCanvas>.Instance.popupGameplay.ListProgressBooster[0].gameObject.SetActive(false);
            }
        }

        if (isIndicator)
        {
            Singleton<MainCanvas>.Instance.popupGameplay.UpdateSlider(1, TimeUntilReset(dateTimeStart_Indicator, 15));
            if (TimeUntilReset(dateTimeStart_Indicator, 15) <= TimeSpan.Zero)
            {
                isIndicator = false;
                Singleton<MainCanvas>.Instance.popupGameplay.ListProgressBooster[1].gameObject.SetActive(false);
                Singleton<MainCanvas>.Instance.popupGameplay.OffInidicator();
            }
        }

        if (isFlash)
        {
            if (TimeUntilReset(dateTimeStart_Flash, 15) > TimeSpan.Zero)
            {
                // Speed is recomputed every tick from the current row plus 0.03, for example 0.045
                // becomes 0.075, overriding any speed the server sent while the booster is active.
                m_speed = Singleton<GameData>.Instance.cSVHoleDatas[m_currentSize].Speed + 0.03f;
            }
            else
            {
                isFlash = false;
                VFX_Flash.gameObject.SetActive(false);
                // On expiry, speed reverts to the row's base value.
                m_speed = Singleton<GameData>.Instance.cSVHoleDatas[m_currentSize].Speed;
            }
        }
    }

    public void Flash()
    {
        dateTimeStart_Flash = DateTime.Now;
        isFlash = true;
        VFX_Flash.gameObject.SetActive(true);
        VFX_Flash.Clear();
        VFX_Flash.Play();
    }

    /// <summary>
    /// Returns start plus duration minus now: a booster started 3 s ago with 8 s left gives 5 s,
    /// and an expired one gives a negative span. It uses the local clock, so pausing does not stop
    /// it.
    /// </summary>
    private TimeSpan TimeUntilReset(DateTime dateTimeStart, float time)
    {
        DateTime currentTime = DateTime.Now;
        return dateTimeStart.AddSeconds(time) - currentTime;
    }

    public void Booster_UpSize()
    {
        // While active, a repeat call does nothing and does not restart the timer.
        if (!isUpSize)
        {
            isUpSize = true;
            CheckUseBoosterSize();
            transform.DOScale(new Vector3(m_scale, 1, m_scale), 1.5f);
            Singleton<CameraController>.Instance.SetOrthorSizeCamera(m_scale);
            dateTimeStart_UpSize = DateTime.Now;
        }
    }

    public void Booster_Freeze()
    {
        if (!isFreeze)
        {
            VFX_BoosterFreeze.gameObject.SetActive(true);
            VFX_BoosterFreeze.Clear();
            VFX_BoosterFreeze.Play();
            dateTimeStart_Freeze = DateTime.Now;
            isFreeze = true;
            Singleton<GameController>.Instance.isCountingTime = false;
        }
    }

    public void Booster_Magnet()
    {
        if (!isMagnet)
        {
            VFX_BoosterMagnet.gameObject.SetActive(true);
            VFX_BoosterMagnet.Clear();
            VFX_BoosterMagnet.Play();
            dateTimeStart_Magnet = DateTime.Now;
            isMagnet = true;
        }
    }

    public void Booster_Indicator()
    {
        if (!isIndicator)
        {
            dateTimeStart_Indicator = DateTime.Now;
            isIndicator = true;
        }
    }

    /// <summary>
    /// Moves each active booster's start time later by the given seconds, extending its remaining
    /// time by that amount; Flash is not shifted.
    /// </summary>
    public void ReturnTimeBooster(float time)
    {
        if (isFreeze)
        {
            dateTimeStart_Freeze = dateTimeStart_Freeze.AddSeconds(time);
        }

        if (isIndicator)
        {
            dateTimeStart_Indicator = dateTimeStart_Indicator.AddSeconds(time);
        }

        if (isMagnet)
        {
            dateTimeStart_Magnet = dateTimeStart_Magnet.AddSeconds(time);
        }

        if (isUpSize)
        {
            dateTimeStart_UpSize = dateTimeStart_UpSize.AddSeconds(time);
        }
    }

    public void StunByBomb()
    {
        ObjectPoolingManager.Instance.SpawnPooling("VFX_Bomb", new Vector3(transform.position.x, transform.position.y + 0.5f, transform.position.z));
        imgSliderStun.gameObject.SetActive(true);
        VFX_StunByBomb.gameObject.SetActive(true);
        imgSliderStun.fillAmount = 1;
        VFX_StunByBomb.Clear();
        VFX_StunByBomb.Play();
        isStun = true;
        // The stun lasts as long as this 5 s fill tween from 1 to 0; its completion hides the
        // indicators and allows movement again.
        imgSliderStun.DOFillAmount(0, 5).OnComplete(() =>
        {
            imgSliderStun.gameObject.SetActive(false);
            VFX_StunByBomb.gameObject.SetActive(false);
            isStun = false;
        });
    }

    public void EndGame()
    {
        VFX_EndGame.gameObject.SetActive(true);
        VFX_EndGame.Clear();
        VFX_EndGame.Play();
        Singleton<SoundManager>.Instance.PlaySoundOneShotButton(SoundType.FireWork);
    }

    #region LOGIC SET UP HOLE
    /// <summary>
    /// Runs on the server: loads row 0 values, then sends them to the owner and broadcasts the size
    /// label and slider to all observers.
    /// </summary>
    [ServerRpc(RequireOwnership = true)]
    void OnInit()
    {
        m_currentExp = 0;
        m_currentSize = 0;
        m_scale = Singleton<GameData>.Instance.cSVHoleDatas[m_currentSize].Scale;
        m_speed = Singleton<GameData>.Instance.cSVHoleDatas[m_currentSize].Speed;

        ClientSetScale(Owner, m_scale);
        ClientUpSize(Owner, m_currentSize, m_scale, m_currentExp, m_speed);
        ObserversUpdateUI(m_currentSize, m_currentExp, Singleton<GameData>.Instance.cSVHoleDatas[m_currentSize].ExpToUpSize);
    }

    [ServerRpc(RequireOwnership = true)]
    public void ServerUpSize()
    {
        // Keeps the surplus exp and advances one row, then reloads scale and speed from the new
        // row.
        m_currentExp -= Singleton<GameData>.Instance.cSVHoleDatas[m_currentSize].ExpToUpSize;
        m_currentSize++;
        m_scale = Singleton<GameData>.Instance.cSVHoleDatas[m_currentSize].Scale;
        m_speed = Singleton<GameData>.Instance.cSVHoleDatas[m_currentSize].Speed;

        ClientSetScale(Owner, m_scale);
        ClientUpSize(Owner, m_currentSize, m_scale, m_currentExp, m_speed);
        ObserversUpdateUI(m_currentSize, m_currentExp, Singleton<GameData>.Instance.cSVHoleDatas[m_currentSize].ExpToUpSize);
    }

    /// <summary>
    /// Applies the server's values on the owner, sets the slider maximum to the new row's
    /// threshold, and after 0.4 s plays a pop to 1.2 times the scale for 0.2 s and back in 0.1 s.
    /// For example, scale 2 goes to 2.4 and back to 2. The final true makes the delay ignore
    /// Time.timeScale.
    /// </summary>
    [TargetRpc]
    void ClientUpSize(NetworkConnection ownerConn, int newSize, float newScale, int exp, float speed)
    {
        if (!IsOwner || ownerConn != Owner)
            return;
        VFX_LevelUp.Clear();
        VFX_LevelUp.Play();
        m_currentSize = newSize;
        m_currentExp = exp;
        m_speed = speed;

        sliderLevel.maxValue = Singleton<GameData>.Instance.cSVHoleDatas[newSize].ExpToUpSize;
        tweenSlider?.Kill();
        tweenSlider = sliderLevel.DOValue(m_currentExp, 0.3f);
        txtSize.text = ($"Size {newSize}");
        Singleton<CameraController>.Instance.SetOrthorSizeCamera(newScale);

        DOVirtual.DelayedCall(0.4f, () =>
        {
            transform.DOScale(new Vector3(newScale * 1.2f, 1, newScale * 1.2f), 0.2f).OnComplete(() => transform.DOScale(new Vector3(newScale, 1, newScale), 0.1f));
        }, true);
    }

    /// <summary>
    /// Runs on the server. It adds the bonus to both the exp and the score of the hole on
    /// playerIdentity, sends the owner its new exp total, and passes the score as the enemy score
    /// to each other player in the room whose first object is not this one.
    /// </summary>
    [ServerRpc(RequireOwnership = true)]
    public void ServerClaimExp(NetworkObject playerIdentity, int expBonus, float scale)
    {
        HoleControllerOn hole = playerIdentity.GetComponent<HoleControllerOn>();
        if (hole == null)
        {
            return;
        }

        hole.m_currentExp += expBonus;
        hole.m_yourScore += expBonus;

        hole.ClientUpdateExp(hole.Owner, hole.m_currentExp);
        foreach (var player in RoomManager.Instance.GetRoomById(hole.roomId).Players)
        {
            if (player != Owner)
            {
                NetworkObject playerObject = player.FirstObject;
                if (playerObject != null && playerObject != NetworkObject)
                {
                    HoleControllerOn controller = RoomManager.Instance.GetRoomById(hole.roomId).holeObjects.GetValueOrDefault(player);

                    if (controller != null)
                    {
                        controller.m_enemyScore = m_yourScore;
                        controller.ClientUpdateEnemyScore(controller.Owner, m_yourScore);
                    }
                }

            }
        }
        // Only stores the scale on the owner; ClientClaimExp later applies it to the transform.
        hole.ClientSetScale(hole.Owner, scale);
        // Goes to every observer, but only the owning copy updates its score display.
        ObserversUpdateScoreUI(m_yourScore, m_enemyScore);
        ObserversSpawnTextExp(playerIdentity, expBonus, scale);
        ObserversUpdateUI(m_currentSize, m_currentExp, Singleton<GameData>.Instance.cSVHoleDatas[m_currentSize].ExpToUpSize);
    }

    [ObserversRpc]
    private void ObserversUpdateScoreUI(int yourScore, int enemyScore)
    {
        if (IsOwner && uiRender != null)
        {
            uiRender.UpdateScore(yourScore, enemyScore);
        }
    }

    [TargetRpc]
    public void ClientShowWaitNotification(NetworkConnection ownerConn)
    {
        // Phải là owner và ownerConn trùng khớp với Owner
        if (!IsOwner || ownerConn != Owner)
            return;

        if (uiRender != null)
        {
            uiRender.ShowWaitNotification();
        }
    }


    [TargetRpc]
    public void ClientUpdateEnemyScore(NetworkConnection ownerConn, int newEnemyScore)
    {
        if (!IsOwner || ownerConn != Owner)
            return;

        m_enemyScore = newEnemyScore;

        if (uiRender != null)
        {
            uiRender.UpdateScore(m_yourScore, newEnemyScore);
        }
    }

    [ObserversRpc]
    void ObserversSpawnTextExp(NetworkObject playerIdentity, int expValue, float scale)
    {
        // Kiểm tra nếu playerIdentity hoặc gameObject có thể là null
        if (playerIdentity != null && playerIdentity.gameObject != null)
        {
            Vector3 pos = playerIdentity.gameObject.transform.position;
            // Spawns pooled floating exp text at the hole, tilted 65 degrees about X.
            ObjectPoolingManager.Instance.SpawnPooling("TxtExp", pos, Quaternion.Euler(65, 0, 0)).GetComponent<TxtBonusExp>().Spawn(expValue, scale);
        }
        else
        {
            Debug.LogWarning("PlayerIdentity not found or GameObject is null!");
        }
    }

    /// <summary>
    /// Runs on every client's copy, so all players see this hole's size label and exp bar.
    /// </summary>
    [ObserversRpc]
    private void ObserversUpdateUI(int newSize, float newExp, float maxExp)
    {
        txtSize.text = ($"Size {newSize}");
        sliderLevel.maxValue = maxExp;
        tweenSlider?.Kill();
        tweenSlider = sliderLevel.DOValue(newExp, 0.3f);
    }

    [TargetRpc]
    public void ClientClaimExp(NetworkConnection ownerConn)
    {
        // Phải là owner và ownerConn trùng khớp với Owner
        if (!IsOwner || ownerConn != Owner)
            return;

        // Checks for a level-up first, then snaps the transform to the stored scale.
        CheckSize();
        transform.localScale = new Vector3(m_scale, 1, m_scale);
    }

    /// <summary>
    /// Parameterless overload; it only forwards to the owner's ClientClaimExp.
    /// </summary>
    [ServerRpc(RequireOwnership = true)]
    public void ServerClaimExp()
    {
        ClientClaimExp(Owner);
    }

    [TargetRpc]
    private void ClientUpdateExp(NetworkConnection ownerConn, int expBonus)
    {
        if (!IsOwner || ownerConn != Owner)
            return;
        // The value replaces m_currentExp rather than being added to it, because the server sends
        // its running total.
        m_currentExp = expBonus;
    }

    [TargetRpc]
    public void ClientSetScale(NetworkConnection ownerConn, float scale)
    {
        // Phải là owner và ownerConn trùng khớp với Owner
        if (!IsOwner || ownerConn != Owner)
            return;

        m_scale = scale;
    }
    #endregion

    #region LOGIC SET ROOM
    private void OnCollisionEnter(Collision collision)
    {
        // The flag is set on each hole involved, and any single exit from another hole clears it.
        if (collision.transform.GetComponent<HoleControllerOn>())
        {
            Debug.LogError("Collising Hole");
            isCollisingWithHole = true;
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        if (collision.transform.GetComponent<HoleControllerOn>())
        {
            isCollisingWithHole = false;
        }
    }

    [TargetRpc]
    public void ClientUpdateScore(NetworkConnection ownerConn, int yourScore, int enemyScore)
    {
        // Overwrites both stored scores and the display on the owner only.
        if (!IsOwner || ownerConn != Owner) 
            return;

        m_yourScore = yourScore;
        m_enemyScore = enemyScore;

        if (uiRender != null)
        {
            uiRender.UpdateScore(yourScore, enemyScore);
        }
    }

    [TargetRpc]
    public void ClientUpdateRoomID(NetworkConnection ownerConn, string roomId)
    {
        // Only the owner's copy stores the room id.
        if (!IsOwner || ownerConn != Owner)
            return;
        this.roomId = roomId;
    }
    #endregion
}
