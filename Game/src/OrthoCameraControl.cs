/*
 * Moves and zooms an orthographic camera along eased curves, clamped to world bounds. SetTarget
 * and SetOrthoSize load SigmoidFunction curves that Update samples each frame. Movement is clamped
 * to LowerBounds..UpperBounds and zoom to MinOrthoSize..MaxOrthoSize. SetCameraSlowDownMode makes
 * Update glide from the last measured camera velocity instead of following the move curve until
 * the glide time runs out. Update also measures velocity every frame for that glide.
 */
using UnityEngine;

public class OrthoCameraControl : Singleton<OrthoCameraControl> {

    public const float MinOrthoSize = 85f;
    public const float MaxOrthoSize = 260f;

    public Vector2 ViewportLowerBounds;
    public Vector2 ViewportUpperBounds;
    public Vector3 LowerBounds;
    public Vector3 UpperBounds;

    /// <summary>
    /// Glide state set by SetCameraSlowDownMode: time left, total time, start position and start
    /// velocity.
    /// </summary>
    float timeToStop;
    float initTimeToStop;
    Vector3 initSlowDownPos;
    Vector3 lastCameraSpeed;
    Vector3 cameraInitSpeed;
    SigmoidFunction<Vector3> moveFunction;
    SigmoidFunction<float> orthoSizeFunction;
    bool centerTargetY;
    bool centerTargetX;

    public bool CenterTargetY {
        get {
            return centerTargetY;
        }
        set {
            centerTargetY = value;
        }
    }

    public bool CenterTargetX {
        get {
            return centerTargetX;
        }
        set {
            centerTargetX = value;
        }
    }

    float lastOrthoSize;

    void Awake() {
        orthoSizeFunction = new SigmoidFunction<float>();
        moveFunction = new SigmoidFunction<Vector3>();
        // Both curves start and end at the current values, so the camera holds still until a
        // target is set.
        moveFunction.Set(transform.position, transform.position, 0f);
        orthoSizeFunction.Set(GetComponent<Camera>().orthographicSize, GetComponent<Camera>().orthographicSize, 0f);

    }

    public Vector3 GetTargetPos() {
        return moveFunction.GetEndValue();
    }

    public float GetTargetOrthoSize() {
        return orthoSizeFunction.GetEndValue();
    }

    /// <summary>
    /// The size is clamped first, then the duration is half the change divided by maxsizevel; e.g.
    /// 100 to 200 at 100 per second takes 0.5 s. A maxsizevel of zero or less makes the change
    /// instant.
    /// </summary>
    public void SetOrthoSize(float size, float maxsizevel) {
        size = Mathf.Clamp(size, MinOrthoSize, MaxOrthoSize);
        float sizediff = Mathf.Abs(size - GetComponent<Camera>().orthographicSize);
        float time = 0f;
        if (maxsizevel > 0) {
            time = 0.5f * sizediff / maxsizevel;
        }
        orthoSizeFunction.Set(GetComponent<Camera>().orthographicSize, 
                                size, 
                                time);
    }

    /// <summary>
    /// Counts how long the camera has been nearly still, so that pauses of 0.1 s or less keep the
    /// previous lastCameraSpeed.
    /// </summary>
    float zeroSpeedTime;

    /// <summary>
    /// Glide time is speed divided by 1000, capped at 0.5 s; e.g. 300 units per second gives 0.3 s
    /// and 800 gives 0.5 s. A camera last measured as still gives zero time, so no glide runs.
    /// </summary>
    public void SetCameraSlowDownMode() {
        float maxTime = lastCameraSpeed.magnitude / 1000f;
        if (maxTime > 0.5f)
            maxTime = 0.5f;
        timeToStop = maxTime;
        initTimeToStop = maxTime;
        initSlowDownPos = transform.position;
        cameraInitSpeed = lastCameraSpeed;
    }

    /// <summary>
    /// Clamps t into the game-plane box that ASHelper.Viewport2GamePlane gives for the two viewport
    /// bounds, keeping t's z.
    /// </summary>
    public Vector3 MoveToTargetBox(Vector3 t) {
        Vector3 lp = ASHelper.Viewport2GamePlane(ViewportLowerBounds);
        Vector3 up = ASHelper.Viewport2GamePlane(ViewportUpperBounds);
        Vector3 tBoxed = ASHelper.Clamp3(t, lp, up);
        tBoxed.z = t.z;
        return tBoxed;

    }

    /// <summary>
    /// The viewport box corners are taken relative to the current camera and re-anchored on t. The
    /// current camera position is then clamped into that box, so the camera moves only as far as
    /// the box requires, keeping its z.
    /// </summary>
    Vector3 CalculateTargetNotCentered(Vector3 t) {
        Vector3 lpNoOF = ASHelper.Viewport2GamePlane(ViewportLowerBounds);
        Vector3 upNoOF = ASHelper.Viewport2GamePlane(ViewportUpperBounds);
        Vector3 campos = Camera.main.transform.position;
        Vector3 lp = lpNoOF - campos + t;
        Vector3 up = upNoOF - campos + t;
        Vector3 tBoxed = ASHelper.Clamp3(campos, lp, up);
        tBoxed.z = campos.z;
        return tBoxed;

    }

    /// <summary>
    /// Bounds apply to t before the off-centre step. Zeroing timeToStop cancels any glide in
    /// progress.
    /// </summary>
    public void SetTarget(Vector3 t, bool centertarget, float desiredvelocity, float mintime, float maxtime, bool usercontrolallowed) {
        t = RestrictToBounds(t);
        timeToStop = 0f;


        if (!centertarget) {
            t = CalculateTargetNotCentered(t);
        }

        Vector3 diff = t - transform.position;
        t = transform.position + diff;
        // Duration is half the distance over desiredvelocity, clamped to mintime..maxtime; e.g.
        // 400 units at 200 per second gives 1 s, or 0.8 s if maxtime is 0.8. A non-positive
        // velocity yields mintime.
        float time = 0f;
        if (desiredvelocity > 0) {
            time = 0.5f * diff.magnitude/ desiredvelocity;
        }
        time = Mathf.Clamp(time, mintime, maxtime);
        moveFunction.Set(transform.position, t, time);
    }

    /// <summary>
    /// Clamps x, y and z separately, so LowerBounds and UpperBounds must admit the camera's depth.
    /// </summary>
    Vector3 RestrictToBounds(Vector3 p) {
        for(int i=0; i<3; ++i) 
            p[i] = Mathf.Clamp(p[i], LowerBounds[i], UpperBounds[i]);
        return p;
    }

    // Update is called once per frame
    void Update() {
        Vector3 oldp = transform.position;
        // Glide position is start + v(t − t²/2T), whose speed falls linearly from v to zero at T;
        // e.g. v 300 and T 0.3 cover 45 units. The move curve is reset to the current position
        // each frame, so the camera rests where the glide ends.
        if (timeToStop > 0f) {
            timeToStop -= Time.deltaTime;
            float elapsed = initTimeToStop - timeToStop;
            transform.position = RestrictToBounds( initSlowDownPos +   cameraInitSpeed * (elapsed - elapsed * elapsed / (2f * initTimeToStop)));
            moveFunction.Set(transform.position, transform.position, 0f);
        }
        else {
            Vector3 p = moveFunction.GetValue(Time.deltaTime);
            // The curve's z is dropped, so the camera's depth never changes through movement.
            p.z = transform.position.z;
           

            transform.position = RestrictToBounds(p);
        }
        // Skipped when deltaTime is zero, which avoids dividing by zero and also holds the zoom
        // still while time is stopped.
        if (Time.deltaTime > 0f) {
            Vector3 camvel = (transform.position - oldp) / Time.deltaTime;
        
            if (camvel.magnitude < 0.01f) {
                zeroSpeedTime += Time.deltaTime;
                if (zeroSpeedTime > 0.1f)
                    lastCameraSpeed = camvel;
            }
            else {
                zeroSpeedTime = 0f;
                lastCameraSpeed = camvel;
            }
            GetComponent<Camera>().orthographicSize = orthoSizeFunction.GetValue(Time.deltaTime);
        }
    }
}
