/*
 * Draws a beam from this object toward the point under the mouse while the left button is held.
 * Pressing spawns the start, end and line objects, holding re-aims them each frame through
 * ShootBeamInDir, and releasing destroys them; Escape quits the application.
 */
using UnityEngine;

public class SciFiBeam : MonoBehaviour
{
    [Header("Prefabs")]
    public GameObject beamLineRendererPrefab;
    public GameObject beamStartPrefab;
    public GameObject beamEndPrefab;
    private GameObject beamStart;
    private GameObject beamEnd;
    private GameObject beam;
    private LineRenderer line;

    [Header("Adjustable Variables")]
    public float beamEndOffset = 1f;
    public float textureScrollSpeed = 8f;
    public float textureLengthScale = 3f;

    void Start()
    {

    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
        // The press, release and held checks run in this order within one frame. On the press
        // frame the objects exist before ShootBeamInDir uses them, and on the release frame
        // GetMouseButton is already false, so destroyed objects are not touched.
        if (Input.GetMouseButtonDown(0))
        {
            beamStart = Instantiate(beamStartPrefab, new Vector3(0, 0, 0), Quaternion.identity);
            beamEnd = Instantiate(beamEndPrefab, new Vector3(0, 0, 0), Quaternion.identity);
            beam = Instantiate(beamLineRendererPrefab, new Vector3(0, 0, 0), Quaternion.identity);
            line = beam.GetComponent<LineRenderer>();
        }
        if (Input.GetMouseButtonUp(0))
        {
            Destroy(beamStart);
            Destroy(beamEnd);
            Destroy(beam);
        }
        if (Input.GetMouseButton(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray.origin, ray.direction, out hit))
            {
                Vector3 dir = hit.point - transform.position;
                ShootBeamInDir(transform.position, dir);
            }
        }
    }

    void ShootBeamInDir(Vector3 start, Vector3 dir)
    {
        line.positionCount = 2;
        line.SetPosition(0, start);
        beamStart.transform.position = start;

        Vector3 end = Vector3.zero;
        RaycastHit hit;
        if (Physics.Raycast(start, dir, out hit))
        {
            // The end is pulled back along the beam by beamEndOffset: with the default 1, a hit 10
            // units away puts the end 9 units from start.
            end = hit.point - (dir.normalized * beamEndOffset);
        }
        else
        {
            end = transform.position + (dir * 100);
        }

        beamEnd.transform.position = end;
        line.SetPosition(1, end);

        beamStart.transform.LookAt(beamEnd.transform.position);
        beamEnd.transform.LookAt(beamStart.transform.position);

        float distance = Vector3.Distance(start, end);
        // Tiling follows length, so a 9-unit beam with textureLengthScale 3 repeats the texture 3
        // times; the offset scroll changes the shared material, so every renderer using it
        // scrolls.
        line.sharedMaterial.mainTextureScale = new Vector2(distance / textureLengthScale, 1f);
        line.sharedMaterial.mainTextureOffset -= new Vector2(Time.deltaTime * textureScrollSpeed, 0);
    }
}
