/*
 * Runs one networked ball. The owning client steers it toward the mouse or joystick, eats smaller
 * enemy balls and, later, its own sibling balls, and spawns split or fired copies through Photon
 * instantiation. It also streams position, mass, alive flag and score, while remote copies
 * interpolate between the positions they receive. GameManager holds the state the owned balls
 * share: the myHeros list, colors, send rate, input mode and average position. Update runs depth,
 * interpolation and self-eat timing. UpdateMe and DetectCollisions are public entry points:
 * DetectCollisions nudges neededPosition, and the next UpdateMaster writes that target into the
 * transform.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class BaseHero : Photon.MonoBehaviour
{
    private GameManager GameMgr;

    public string playerName = string.Empty;
    public float mass = 10;
    public float score = 10;

    /// <summary>
    /// The target position for the next owned movement step. On remote copies it holds the
    /// interpolated position instead.
    /// </summary>
    public Vector3 neededPosition = Vector3.zero;

    public bool _active;
    private float _cos;
    private float _sin;

    public float oldSpeedX;
    public float oldSpeedY;
    public float speedX;
    public float speedY;

    /// <summary>
    /// Interpolation progress from lastPos to correctPos on remote copies. Each received state
    /// resets it to 0.
    /// </summary>
    private float fraction = 0;
    private Vector3 correctPos;
    private Vector3 lastPos;
    public float posZ;
    /// <summary>
    /// A remote copy stays hidden until its first state arrives, so it never shows at its spawn
    /// point.
    /// </summary>
    private bool firstSynk;

    private GameObject spriteO;
    private GameObject spriteI;
    private GameObject spriteS;
    private GameObject spriteN;

    /// <summary>
    /// The default of -1 is out of range, so Start picks a random color unless instantiation data
    /// supplies an index.
    /// </summary>
    private int colorIndex = -1;
    /// <summary>
    /// Counts down in Update. Once it reaches 0, selfEatCorrection grows by one each second: it
    /// shrinks the separation radius to zero over 15 seconds, and above 1 it lets siblings eat each
    /// other.
    /// </summary>
    private float selfEatTimer = 30;
    private float selfEatCorrection = 0;

    public float fireSpeed = 84.84f;


    public bool moveOnlyByKey;
    private Vector3 shadowPos = Vector3.zero;

    private Joystick joyPos;

    public float avgMass;
    public int avgPing;

    void Start()
    {
        GameMgr = GameObject.Find("GameManager").GetComponent<GameManager>();
        joyPos = GameMgr.camGui.transform.Find("Anchor (LowerRight)/joystickPos").GetComponent<Joystick>();

        spriteO = transform.Find("spriteOuter").gameObject;
        spriteI = transform.Find("spriteInner").gameObject;
        spriteS = transform.Find("spriteShadow").gameObject;
        spriteN = transform.Find("textName").gameObject;

        // Only the owner reads motion and score from the instantiation data. The layout is [mass,
        // speedX, speedY, score, name, colorIndex], as built by addHeroChild and FireClone. The
        // first owned ball also becomes GameMgr.hero and triggers Init.
        if (photonView.isMine)
        {
            //init game manager reference
            if (GameMgr.hero == null)
            {
                GameMgr.hero = this;
                GameMgr.Init();
            }

            name = "hero";
            gameObject.name = name;

            GameMgr.myHeros.Add(this);

            if (photonView.instantiationData != null) {
            object[] data = photonView.instantiationData;
                mass = (float)data[0];

                oldSpeedX = (float)data[1];
                oldSpeedY = (float)data[2];

                score = (float)data[3];
            }




        }
        else {

            name = "enemy";
            gameObject.name = name;
            setVisible(false);
        }


        // Name and color are read on every copy, but only when the data has at least six entries.
        if (photonView.instantiationData != null && photonView.instantiationData.Length > 5) {
            object[] data = photonView.instantiationData;

            if (data[4] is string)
                playerName = (string)data[4];
            if (data[5] is int)
                colorIndex = (int)data[5];
        }

        avgMass = 0;
        avgPing = 600;

        transform.Find("textName").GetComponent<tk2dTextMesh>().text = playerName;

        neededPosition = transform.position;
        correctPos = transform.position;
        lastPos = transform.position;


        // Visual size is mass times 0.1 on every axis, so mass 100 gives scale 10.
        transform.localScale = new Vector3(mass * 0.1f, mass * 0.1f, mass * 0.1f);

        _active = true;


        //choose skin color
        if (colorIndex < 0 || colorIndex >= GameMgr.Colors.Count)
        {
            // Both branches set GameMgr.playerColor, so the last ball to start decides it.
            colorIndex = Random.Range(0,GameMgr.Colors.Count);
            GameMgr.playerColor= GameMgr.Colors[colorIndex];
        }
        else
        {
            GameMgr.playerColor = GameMgr.Colors[colorIndex];
        }
        // The outer ring uses 90% of the inner color's RGB, which makes it slightly darker.
        Color newColor = new Color(GameMgr.playerColor.r * 0.9f, GameMgr.playerColor.g * 0.9f, GameMgr.playerColor.b * 0.9f);

        spriteI.GetComponent<tk2dSprite>().color = GameMgr.playerColor;
        spriteO.GetComponent<tk2dSprite>().color = newColor;

        GameMgr.gamePlayed = true;

    }

    void setVisible(bool vis) {
        spriteO.SetActive(vis);
        spriteI.SetActive(vis);
        spriteS.SetActive(vis);
        spriteN.SetActive(vis);
    }

    public void addMass(float _mass, float _score)
    {
        if (photonView.isMine && _active) {
            // Sums the GameManager.area values of both half-masses, converts the total back
            // through GameManager.radius and doubles it. Mass therefore combines like a diameter
            // rather than adding linearly.
            mass = GameManager.radius(GameManager.area(_mass * 0.5f) + GameManager.area(mass * 0.5f)) * 2 ;

            score += _score;


            // A gain above 2 tweens the scale over 0.5 s, first killing any running tween so two
            // tweens never drive localScale at once. A smaller gain snaps the scale directly.
            if (_mass > 2) {
                HOTween.Kill(transform);
                HOTween.To(transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(mass * 0.1f, mass * 0.1f, mass * 0.1f)).Ease(EaseType.EaseOutCubic));
            }
            else
                transform.localScale = new Vector3(mass * 0.1f, mass * 0.1f, mass * 0.1f);

        }
    }

    public void decreaseMass()
    {
        float scoreDecreaseSpeed = 3;
        float massDecreaseSpeed = 6;

        // The rate scales linearly with mass clamped to 50..400. At mass 50 the factor is 30/380 ≈
        // 0.079, giving mass loss ≈ 0.47 and score loss ≈ 0.24 per second. At mass 400 the full 6
        // and 3 apply, and below 50 the mass-50 rate is used.
        float constValue = Mathf.Clamp(mass,50, 400);

        float constFraction = 1 * (constValue - 20) / 380.0f;

        scoreDecreaseSpeed *= constFraction;
        massDecreaseSpeed *= constFraction;

        mass = GameManager.radius(GameManager.area(mass * 0.5f) - GameManager.area(massDecreaseSpeed * Time.deltaTime * 0.5f)) * 2;
        score -= scoreDecreaseSpeed * Time.deltaTime;

        transform.localScale = new Vector3(mass * 0.1f, mass * 0.1f, mass * 0.1f);
    }

    [RPC]
    public void die(Vector3 eaterPos)
    {
        // Only the owner's copy is authoritative. A non-owner forwards the death to the owner by
        // RPC and plays the same 0.2 s slide toward the eater locally, so the ball vanishes at
        // once on this client.
        if (photonView.isMine)
        {
            _active = false;
            HOTween.To(transform, 0.2f, new TweenParms().Prop("position", eaterPos).OnComplete(hide)) ;
        }
        else {
            photonView.RPC("die", photonView.owner, eaterPos);
            _active = false;
            HOTween.To(transform, 0.2f, new TweenParms().Prop("position", eaterPos).OnComplete(hide));
        }
    }

    public void hide()
    {
        if (photonView.isMine)
        {
            // Game over comes only when no owned ball is still active, whether it was the single
            // remaining ball or the last of several.
            if (GameMgr.myHeros.Count > 1)
            {
                bool anyAlive = false;

                for (int i = 0; i < GameMgr.myHeros.Count; i++)
                    if (GameMgr.myHeros[i]._active)
                        anyAlive = true;

                if (anyAlive)
                    {

                    } else {
                        GameMgr.GameOver();
                    }
            }
            else {
                GameMgr.GameOver();
            }
        }
        gameObject.SetActive(false);
    }

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Read order must match write order: position, mass, active flag, score.
        if (stream.isWriting)
        {

            stream.SendNext(transform.position);
            stream.SendNext(mass);
            stream.SendNext(_active);
            stream.SendNext(score);
        }
        else if (_active)
        {
            correctPos = (Vector3)stream.ReceiveNext();
            lastPos = transform.position;
            float newMass = (float)stream.ReceiveNext();
            fraction = 0;
            _active = (bool)stream.ReceiveNext();
            score = (float)stream.ReceiveNext();

            if (!_active)
                gameObject.SetActive(false);


            if (!firstSynk) {
                setVisible(true);
                firstSynk = true;
            }

            // Growth of more than 2, or any shrink, tweens over 0.5 s. Small growth, such as
            // eating food, snaps.
            if (newMass > mass + 2 || newMass < mass) {

                HOTween.Kill(transform);
                HOTween.To(transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(newMass * 0.1f, newMass * 0.1f, newMass * 0.1f)).Ease(EaseType.EaseOutCubic));
            }
            else
                transform.localScale = new Vector3(newMass * 0.1f, newMass * 0.1f, newMass * 0.1f);

            mass = newMass;
        }
    }



    private void FixCollision (BaseHero secondBall, float currentDist) {

        // Both radii are scaled by correctionCoef, which falls from 1 to 0 during the 15 seconds
        // after self-eat timing starts, so siblings gradually sink into each other.
        float correctionCoef = (15 - selfEatCorrection) / 15.0f;

        correctionCoef = Mathf.Clamp(correctionCoef,  0.0f , 1.0f);

        float ma = mass * 0.5f * correctionCoef;
        float mb = secondBall.mass * 0.5f * correctionCoef;

        // Divides the line between the centers in the ratio of the two radii, giving the point
        // where the touching circles meet. The push direction runs from that point toward this
        // ball.
        float centerX = (neededPosition.x * mb + secondBall.neededPosition.x * ma) / (ma + mb);
        float centerY = (neededPosition.y * mb + secondBall.neededPosition.y * ma) / (ma + mb);

        float distX = neededPosition.x - centerX;
        float distY = neededPosition.y - centerY;

        float angle = Mathf.Atan2(distY, distX);

        float cosA = Mathf.Cos(angle);
        float sinA = Mathf.Sin(angle);

        // Each ball moves a tenth of the overlap per call. For radii 10 and 10 at distance 15, the
        // overlap is 5 and each moves about 0.5, so the balls separate over several frames instead
        // of jumping apart.
        float moveDist = (ma + mb - currentDist) * 0.5f  *1.001f * 0.2f;

        neededPosition.x+= moveDist * cosA;
        neededPosition.y+= moveDist * sinA;

        secondBall.neededPosition.x -= moveDist * cosA;
        secondBall.neededPosition.y -= moveDist * sinA;


    }

    public void DetectCollisions()
    {


        for (int i = 0; i < GameMgr.myHeros.Count; i++)
        {
            if (GameMgr.myHeros[i] != this && GameMgr.myHeros[i]._active)
            {


                float deltaX = GameMgr.myHeros[i].neededPosition.x - neededPosition.x;
                float deltaY = GameMgr.myHeros[i].neededPosition.y - neededPosition.y;


                // Squared distances are compared with squared summed radii, so the square root is
                // taken only on an actual overlap. Once correctionCoef reaches 0, comboMass is 0
                // and no pair is separated.
                float currentDist = deltaX * deltaX + deltaY * deltaY;

                float correctionCoef = (15 - selfEatCorrection) / 15.0f;

                correctionCoef = Mathf.Clamp(correctionCoef, 0.0f, 1.0f);

                float comboMass = (mass * 0.5f + GameMgr.myHeros[i].mass * 0.5f) * correctionCoef;

                if (currentDist < comboMass * comboMass)
                {
                    FixCollision(GameMgr.myHeros[i],Mathf.Sqrt(currentDist));
                }
            }
        }
    }

    public void UpdateMe() {
        if (_active && photonView.isMine)
        {
            UpdateMaster();
        }

    }



    public void Update()
    {
        // Smaller balls get a larger z. Mass 20 gives 730 and mass 100 gives 625. The formula
        // switches at mass 30, from 720 to 642.5.
        if (mass < 30)
            posZ = 750 - mass ;
        else
            posZ = 650 - mass  * 0.25f;

        //Update object state
        if (!photonView.isMine)
        {
             // The lerp reaches the latest received position after 1/(sendRate-1) seconds,
             // slightly longer than one send interval. Vector3.Lerp clamps past 1, so the ball
             // waits there until the next packet.
             fraction =  fraction + Time.deltaTime *  ( GameMgr.sendRate - 1);
             neededPosition = Vector3.Lerp(lastPos, correctPos,fraction);
             neededPosition.z = posZ ;
             transform.position = neededPosition;

            shadowPos = spriteS.transform.localPosition;
            // The local offset is divided by scale, so the shadow's world depth stays near 760
            // whatever the ball's size.
            shadowPos.z = (760 - transform.position.z) / transform.localScale.x;
            spriteS.transform.localPosition = shadowPos;
        }

        selfEatTimer -= Time.deltaTime;
        if (selfEatTimer <= 0)
        {
            selfEatCorrection += Time.deltaTime;
        }
        else
            selfEatCorrection = 0;

        // Inner sprite scale rises from 0.85 to a cap of 0.99, which is reached at mass 70.
        spriteI.GetComponent<tk2dSprite>().scale = new Vector3(0.85f + Mathf.Clamp(mass * 0.002f, 0.0f, 0.14f), 0.85f + Mathf.Clamp(mass * 0.002f, 0.0f, 0.14f), 0.85f + Mathf.Clamp(mass * 0.002f, 0.0f, 0.14f));


    }

    public void addHeroChild(float _mass, float _score) {

        // The launch direction is the angle of a random point in a 200-by-200 square.
        float randX = Random.Range(-100.0f, 100.0f);
        float randY = Random.Range(-100.0f, 100.0f);

        float newAngle = Mathf.Atan2(randY, randX);
        float newCos = Mathf.Cos(newAngle);
        float newSin = Mathf.Sin(newAngle);

        //Stop Collision for a while
        GameMgr.noSelfCollisinTimer = 0.3f;
        // Splitting restarts this ball's self-eat countdown at 30–33 s, so its pieces merge back
        // only after that delay.
        selfEatTimer = 30 + Random.Range( 0.0f, 3.0f);
        selfEatCorrection = 0;

        float constValue = Mathf.Clamp(_mass,10,250);
        // Launch speed grows linearly from 250 at mass 10 to 900 at mass 250. For example, mass
        // 130 gives 575.
        fireSpeed = 650 * (constValue - 10) / 240.0f + 250;

        object[] instantiationData = new object[6];
        instantiationData[0] = _mass;
        instantiationData[1] = fireSpeed * newCos;
        instantiationData[2] = fireSpeed * newSin;
        instantiationData[3] = _score;
        instantiationData[4] = GameMgr.playerName;
        instantiationData[5] = colorIndex;

        PhotonNetwork.Instantiate("BaseHero", new Vector3(transform.position.x, transform.position.y, transform.position.z) , Quaternion.identity, 0,instantiationData);


    }

    public void splitHero() 
    {
        // Halves this ball's area and score first. Each of the eight children then gets an eighth
        // of the halved values, so together they carry as much as the parent keeps.
        mass = GameManager.radius(GameManager.area(mass * 0.5f) * 0.5f) * 2;
        score *= 0.5f;

        HOTween.Kill(transform);
        HOTween.To(transform, 0.2f, new TweenParms().Prop("localScale", new Vector3(mass * 0.1f, mass * 0.1f, mass * 0.1f)).Ease(EaseType.EaseOutCubic));

        //Stop Collision for a while
        GameMgr.noSelfCollisinTimer = 0.3f;
        selfEatTimer = 30 + Random.Range(0.0f, 3.0f);
        selfEatCorrection = 0;

        float newMass = GameManager.radius(GameManager.area(mass * 0.5f) * 0.125f) * 2;
        float newScore = score * 0.125f;
        for (int i = 0; i < 8; i++) {
            addHeroChild(newMass, newScore);
        }
    }

    [RPC]
    public void hitByStar()
    {
        if (photonView.isMine)
        {
            splitHero();
        }
        else {
            // A non-owner forwards the hit to the owner, since only the owner can split and
            // instantiate.
            photonView.RPC("hitByStar", photonView.owner);
        }
    }

    public void FireClone()
    {
        mass = GameManager.radius(GameManager.area(mass * 0.5f) * 0.5f) * 2;
        score *= 0.5f;

        HOTween.Kill(transform);
        HOTween.To(transform, 0.2f, new TweenParms().Prop("localScale", new Vector3(mass * 0.1f, mass * 0.1f, mass * 0.1f)).Ease(EaseType.EaseOutCubic));

        //Stop Collision for a while
        GameMgr.noSelfCollisinTimer = 0.3f;
        selfEatTimer = 30 + Random.Range(0.0f, 3.0f);
        selfEatCorrection = 0;

        float constValue = Mathf.Clamp(mass,10,250);
        fireSpeed = 650 * (constValue - 10) / 240.0f + 250;


        object[] instantiationData = new object[6];
        instantiationData[0] = mass;
        // The clone launches along the steering direction stored by the last UpdateMaster. The
        // retained oldSpeed then blends it back toward normal steering speed.
        instantiationData[1] = fireSpeed * _cos;
        instantiationData[2] = fireSpeed * _sin;
        instantiationData[3] = score;
        instantiationData[4] = GameMgr.playerName;
        instantiationData[5] = colorIndex;

        PhotonNetwork.Instantiate("BaseHero", new Vector3(transform.position.x, transform.position.y, transform.position.z), Quaternion.identity, 0,instantiationData);

    }





    private void UpdateMaster()
    {
        GameObject[] heros = GameObject.FindGameObjectsWithTag("hero");
        if (heros.Length > 1)
        {
            foreach (GameObject item in heros)
            {
                BaseHero hero = item.GetComponent<BaseHero>();
                if (hero._active) {

                    // Only balls named "enemy" are caught here, since Start names every owned ball
                    // "hero". The enemy must be under 90% of this mass, and its center must lie
                    // inside this ball's radius.
                    if (item.name != "hero" && hero.mass < mass * 0.9f)
                    {
                        float distX = item.transform.position.x - transform.position.x;
                        float distY = item.transform.position.y - transform.position.y;

                        float dist = distX * distX + distY * distY;

                        float massd = mass * 0.5f;

                        if (dist <= massd * massd)
                        {
                            addMass(hero.mass, hero.score);
                            hero.die(transform.position);
                        }
                    }

                    // Sibling eating has no size check. It is allowed once selfEatCorrection
                    // exceeds 1, i.e. more than a second after selfEatTimer runs out.
                    if (item.name == "hero" && selfEatCorrection > 1.0f && hero != this)
                    {
                        float distX = item.transform.position.x - transform.position.x;
                        float distY = item.transform.position.y - transform.position.y;

                        float dist = distX * distX + distY * distY;

                        float massd = mass * 0.5f;

                        if (dist <= massd * massd)
                        {
                            addMass(hero.mass, hero.score);
                            hero.die(transform.position);
                        }
                    }
                }
            }
        }


        float constValue = Mathf.Clamp(mass,10.0f,250.0f);
        //slow down in some ratio
        float constSpeed = -45 * (constValue - 10) / 240.0f + 60;
        float angle = 0;
        if (!GameMgr.mobileVersion) {

            Vector3 mPos = Camera.main.WorldToScreenPoint(transform.position);

            float dx = Input.mousePosition.x - mPos.x;
            float dy = Input.mousePosition.y - mPos.y;

            angle = Mathf.Atan2(dy, dx);
        } else {

            if (joyPos.dragging)
                angle = joyPos.mAngle;
            else { 
                // With no joystick drag the target speed is zero, and the smoothing below lets the
                // ball coast to a stop.
                constSpeed = 0;
            }
        }


        _cos = Mathf.Cos(angle);
        _sin = Mathf.Sin(angle);

        speedX = constSpeed * _cos;
        speedY = constSpeed * _sin;

        // On mobile, several owned balls are also pulled toward GameMgr.heroAvgPos, with 18% of a
        // speed that falls from 65 to 15 with mass.
        if (GameMgr.mobileVersion && GameMgr.myHeros.Count > 1) {

            float comDX = GameMgr.heroAvgPos.x - transform.position.x;
            float comDY = GameMgr.heroAvgPos.y - transform.position.y;

            float comAngle = Mathf.Atan2(comDY, comDX);
            float com_cos = Mathf.Cos(comAngle);
            float com_sin = Mathf.Sin(comAngle);

            float constComSpeed = -50 * (constValue - 10) / 240.0f + 65;

            speedX += constComSpeed * 0.18f * com_cos;
            speedY += constComSpeed * 0.18f * com_sin;
        }

        // An exponential blend toward the new velocity. At 60 fps each frame moves about 8% of the
        // way, which also lets instantiation launch speeds decay smoothly.
        float smooth = 5 * Time.deltaTime;

        speedX = oldSpeedX * (1 - smooth) + speedX * (smooth);
        speedY = oldSpeedY * (1 - smooth) + speedY * (smooth);

        oldSpeedX = speedX;
        oldSpeedY = speedY;

        // The target computed last call, possibly adjusted by DetectCollisions, is committed
        // before the next target is computed. When moveOnlyByKey is set, it is committed only
        // while B is held.
        if (moveOnlyByKey)
        {
            if (Input.GetKey(KeyCode.B))
            {
                neededPosition.z = posZ;
                transform.position = neededPosition;
            }
        }
        else
            {
                neededPosition.z = posZ;
                transform.position = neededPosition;
            }
        shadowPos = spriteS.transform.localPosition;
        shadowPos.z = (760 - transform.position.z) / transform.localScale.x;
        spriteS.transform.localPosition = shadowPos;

        neededPosition.x = transform.position.x + speedX * Time.deltaTime;
        neededPosition.y = transform.position.y + speedY * Time.deltaTime;

        neededPosition.z = -2;


        // Keeps the ball's edge inside the arena: x and y stay within [-876.5 + r, 888.5 - r],
        // where r is mass/2. Mass 100 caps x at 838.5.
        if (neededPosition.x > 880 + 8.5f - mass * 0.5f)
        {
            neededPosition.x = 880 + 8.5f - mass * 0.5f;
        }
        if (neededPosition.x < -870 - 6.5f + mass * 0.5f)
        {
            neededPosition.x = -870 - 6.5f + mass * 0.5f;
        }
        if (neededPosition.y > 880 + 8.5f - mass * 0.5f)
        {
            neededPosition.y = 880 + 8.5f - mass * 0.5f;
        }
        if (neededPosition.y < -870 - 6.5f + mass * 0.5f)
        {
            neededPosition.y = -870 - 6.5f + mass * 0.5f;
        }

    }
}
