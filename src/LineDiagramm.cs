/*
 * Draws a polyline chart from a float-to-float table as children of this object. Call
 * SetScaleFactors and SetValues before Show. Show puts a point marker at each entry and a
 * two-vertex segment between consecutive entries, with the key as local x and the value as local y
 * after scaling. Hide destroys everything Show created, which the lines and points lists track.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode()]
public class LineDiagramm : MonoBehaviour {

    [SerializeField] GameObject linePrefab;
    [SerializeField] GameObject pointPrefab;

    GameObject lineDiagramm;
    [SerializeField] Dictionary<float, float> values;
    float scaleX;
    float scaleY;

    List<LineRenderer> lines = new List<LineRenderer>();
    List<GameObject> points = new List<GameObject>();


	// Use this for initialization
	void Start () {
        
	}
	
	// Update is called once per frame
	void Update () {
    }

    /// <summary>
    /// Entries are joined in the dictionary's enumeration order, so n entries give n markers and n
    /// - 1 segments, and an empty table creates nothing. With scales 0.006 and 0.1, entry 150 →
    /// 0.59 sits at local (0.9, 0.059, 0).
    /// </summary>
    public void Show ()
    {
        if (values == null)
        {
            Debug.LogError("No Values assigned. Use SetValues(Dictonary<float,float>) first.");
            return;
        }

        float lastKey = 0;
        bool isFirst = true;
        //CREATE PREFABS
        foreach (float key in values.Keys)
        {
            // The first entry gets only a marker, since a segment needs a previous point.
            if (isFirst)
            {
                isFirst = false;
                lastKey = key;

                GameObject point = GameObject.Instantiate(pointPrefab);
                point.transform.parent = this.transform;
                point.transform.localPosition = new Vector3(key * scaleX, values[key] * scaleY, 0);
                point.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

                points.Add(point);

                continue;
            }

            //Draw Line
            GameObject line = Instantiate(linePrefab);

            line.SetActive(false);
            line.transform.parent = this.transform;
            line.SetActive(true);
            line.transform.localPosition = Vector3.zero;
            line.transform.localRotation = Quaternion.identity;

            LineRenderer renderer = line.GetComponent<LineRenderer>();

            // Each segment is its own renderer with exactly two vertices: the previous entry and
            // this one.
            renderer.SetVertexCount(2);
            renderer.SetWidth(0.2f, 0.2f);
            renderer.SetPosition(0, new Vector3(lastKey * scaleX, values[lastKey] * scaleY, 0));
            renderer.SetPosition(1, new Vector3(key * scaleX, values[key] * scaleY, 0));

            lines.Add(renderer);

            GameObject endPoint = GameObject.Instantiate(pointPrefab);
            endPoint.transform.parent = this.transform;
            endPoint.transform.localPosition = new Vector3(key * scaleX, values[key] * scaleY, 0);
            endPoint.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

            points.Add(endPoint);

            lastKey = key;
        }
        
    }

    public void Hide ()
    {
        foreach (GameObject point in points)
        {
            Destroy(point);
        }

        foreach (LineRenderer line in lines)
        {
            Destroy(line.gameObject);
        }

        points.Clear();
        lines.Clear();
        // values is left empty rather than null, so a later Show without SetValues logs no error
        // and draws nothing.
        values = new Dictionary<float, float>();

    }

    /// <summary>
    /// Starts at 0, so an empty table or one with only negative keys returns 0; FindMaximumY
    /// follows the same rule over the values.
    /// </summary>
    float FindMaximumX () 
    {
        float maxX = 0;

        foreach (float key in values.Keys)
        {
            if (key > maxX)
            {
                maxX = key;
            }
        }

        return maxX;
    }

    float FindMaximumY ()
    {
        float maxY = 0;

        foreach (float value in values.Values)
        {
            if (value > maxY)
            {
                maxY = value;
            }
        }

        return maxY;
    }

    /// <summary>
    /// Segment i belongs to the i-th pair of consecutive keys, so this needs lines that Show built
    /// from the same table in the same order. Markers are not moved, and x and y share one factor.
    /// </summary>
    void ScaleDiagramm(float factor)
    {
        float lastKey = 0;
        bool isFirst = true;
        int i = 0;

        foreach (float key in values.Keys)
        {
            if (isFirst)
            {
                isFirst = false;
                lastKey = key;



                continue;
            }

            //Draw Line
            LineRenderer renderer = lines[i];
            renderer.SetPosition(0, new Vector3(lastKey * factor, values[lastKey] * factor, 0));
            renderer.SetPosition(1, new Vector3(key * factor, values[key] * factor, 0));

            lastKey = key;
            i++;
        }

    }

    public void SetValues(Dictionary<float,float> _values)
    {
        if(values == null)
        {
            values = new Dictionary<float, float>();
        }

        values = _values;
    }

    public void SetScaleFactors(float _x, float _y)
    {
        scaleX = _x;
        scaleY = _y;
    }
}
