/*
 * Builds one line chart from a fixed value table when first enabled, choosing the table by the
 * cbCa flag, and keeps the new graph object and its LineDiagramm in two parallel lists. Later
 * enables show the first graph again, and disables hide every graph. SwitchValue keeps one graph
 * visible at a time, either by index or by stepping to the next one. ExecuteInEditMode makes these
 * callbacks, and so chart creation, run in the editor too.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class DiagrammController : MonoBehaviour {

	/// <summary>
	/// Must carry a LineDiagramm component, because each added line is an instance of this prefab.
	/// </summary>
	[SerializeField] private GameObject graphPrefab;
	[SerializeField] private GameObject coordinateSystemPrefab;

	/// <summary>
	/// Both add methods append to both lists together, so lines[i] and lineDiagramms[i] refer to
	/// the same instance; lines stays null until the first add.
	/// </summary>
	private List<GameObject> lines; 
	private List<LineDiagramm> lineDiagramms;
	/// <summary>
	/// Index into lines of the graph SwitchValue currently shows.
	/// </summary>
	private int activeLine;


	[SerializeField] private bool cbCa;

	void Start () {

	}

    void InitDiagramms()
    {
        if (cbCa)
        {
            AddLineCBCA();
        }
        else
        {
            AddLineCB();
        }
    }

	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// An index in range is used as given; otherwise it steps to the next graph and wraps to 0.
	/// With 3 graphs and activeLine 2, SwitchValue() picks 0, and SwitchValue(1) picks 1. The old
	/// graph is turned off before the new one is turned on, so when both are the same graph it ends
	/// up active.
	/// </summary>
	void SwitchValue (int index = -1)
	{

        if (index > -1 && index < lines.Count)
        {
            
		}
		else if(activeLine < lines.Count - 1)
		{
			index = activeLine + 1;
		}
		else
		{
			index = 0;
		}

		Debug.Log("Setting Diagramm to " + index);
		lines[activeLine].SetActive(false);
		lines[index].SetActive(true);

		activeLine = index;
	}

    void AddLineCB()
    {

        Dictionary<float, float> values = new Dictionary<float, float>();

        values.Add(0, 0);
        values.Add(150, 0.59f);
        values.Add(300, 1.47f);
        values.Add(450, 2.64f);
        values.Add(600, 4.11f);
        values.Add(750, 5.89f);
        values.Add(900, 8.00f);
        values.Add(1050, 10.48f);
        values.Add(1200, 13.30f);
        values.Add(1350, 16.6f);
        values.Add(1500, 20.30f);
        values.Add(1650, 24.50f);
        values.Add(1800, 29.29f);
        values.Add(1950, 34.6f);
        values.Add(2100, 40.65f);
        values.Add(2250, 47.30f);
        values.Add(2400, 54.70f);
        values.Add(2550, 62.5f);
        values.Add(2700, 69.8f);
        values.Add(2850, 71.7f);
        values.Add(2875, 67.5f);
        values.Add(3000, 0);


        GameObject line = Instantiate(graphPrefab);

        // The instance is reparented while inactive, then placed at this controller's origin with
        // no local rotation.
        line.SetActive(false);
        line.transform.parent = this.transform;
        line.SetActive(true);
        line.transform.localPosition = Vector3.zero;
        line.transform.localRotation = Quaternion.identity;

        if (lines == null)
        {
            lines = new List<GameObject>();
        }

        lines.Add(line);

        LineDiagramm lineDiagramm = line.GetComponent<LineDiagramm>();

        // Scale factors must be set before Show, which reads them while placing points: for
        // example, entry 2850 → 71.7 lands at local (17.1, 7.17).
        lineDiagramm.SetScaleFactors(0.006f, 0.1f);
        lineDiagramm.SetValues(values);


        lineDiagramm.Show();

        if (lineDiagramms == null)
        {
            lineDiagramms = new List<LineDiagramm>();
        }

        lineDiagramms.Add(lineDiagramm);

        Debug.Log("New Line added to Diagramm (" + (lineDiagramms.Count - 1) + ")");



    }


    /// <summary>
    /// Same steps as AddLineCB with a different table; both tables have 22 entries, keyed from 0 to
    /// 3000.
    /// </summary>
    void AddLineCBCA()
    {

        Dictionary<float, float> values = new Dictionary<float, float>();

        values.Add(0, 0);
        values.Add(150, 0.34f);
        values.Add(300, 0.91f);
        values.Add(450, 1.69f);
        values.Add(600, 2.71f);
        values.Add(750, 3.98f);
        values.Add(900, 5.53f);
        values.Add(1050, 7.37f);
        values.Add(1200, 9.54f);
        values.Add(1350, 12.00f);
        values.Add(1500, 15.05f);
        values.Add(1650, 18.50f);
        values.Add(1800, 22.5f);
        values.Add(1950, 27.20f);
        values.Add(2100, 32.7f);
        values.Add(2250, 39.10f);
        values.Add(2400, 46.6f);
        values.Add(2550, 55.4f);
        values.Add(2700, 65.3f);
        values.Add(2850, 73.7f);
        values.Add(2875, 69.9f);
        values.Add(3000, 0);

        GameObject line = Instantiate(graphPrefab);

        line.SetActive(false);
        line.transform.parent = this.transform;
        line.SetActive(true);
        line.transform.localPosition = Vector3.zero;
        line.transform.localRotation = Quaternion.identity;

        if (lines == null)
        {
            lines = new List<GameObject>();
        }

        lines.Add(line);

        LineDiagramm lineDiagramm = line.GetComponent<LineDiagramm>();

        lineDiagramm.SetScaleFactors(0.006f, 0.1f);
        lineDiagramm.SetValues(values);


        lineDiagramm.Show();

        if (lineDiagramms == null)
        {
            lineDiagramms = new List<LineDiagramm>();
        }

        lineDiagramms.Add(lineDiagramm);

        Debug.Log("New Line added to Diagramm (" + (lineDiagramms.Count - 1) + ")");



    }

    void OnEnable()
    {
        // A null lines list marks the first enable, which builds the chart and leaves activeLine
        // at its default 0.
        if (lines == null)
        {
            InitDiagramms();
            return;
        }
        else
        {
            lines[0].SetActive(true);
            activeLine = 0;
        }
    }

    void OnDisable()
    {
        foreach (GameObject diagramm in lines)
        {
            diagramm.SetActive(false);
        }
    }


}
