using System.Collections;
using UnityEngine;

namespace TrafficLights
{
/// <summary>
/// This class is to handle the traffic light events
/// </summary>
public class TrafficLightController : MonoBehaviour
{
    /// <summary>
    /// Cached by Start. GetInstance searches the scene until then.
    /// </summary>
    private static TrafficLightController _instance;

    //Declare some constants
    public const int Red = 1;
    /// <summary>
    /// These light codes are what CurrentLight holds and what the on-screen indicator compares
    /// against.
    /// </summary>
    public const int Green = 2;
    public const int Yellow = 3;
    //Variables to change traffic light colors
    public Renderer TrafficRed;
    public Renderer TrafficYellow;
    public Renderer TrafficGreen;
    public Material TrafficRedOn;
    public Material TrafficRedOff;
    public Material TrafficYellowOn;
    public Material TrafficYellowOff;
    public Material TrafficGreenOn;
    public Material TrafficGreenOff;
    //KEep track of current traffic light
    public static int CurrentLight = Green;
    //TrafficLight status
    public bool Trafficlightactive = true;

    /***Singleton class to access from another class ***/
    public static TrafficLightController GetInstance()
    {
        return _instance == null ? FindObjectOfType<TrafficLightController>() : _instance;
    }

    /**
     * Intial the variables and start traffic light
     */
    void Start()
	{
		_instance = this;
		// Each light begins at a random point in its cycle, so several lights in a scene are not
		// in sync.
		StartTrafficLight();
	}

	/**
	 * Check if given object is near to traffic light
	 */ 
	public bool IsNear(GameObject nearbyObject)
	{
		// Within 15 world units counts as near. The distance is measured between transform
		// positions, not bounds.
		return Vector3.Distance(gameObject.transform.position, nearbyObject.transform.position) < 15;
    }

    /**
     * Randomly select 3 type of traffic light status
     */
    void StartTrafficLight()
    {
        //Variation of traffic light status
        switch (Random.Range(0, 3))
        {
            case 0:
                StartCoroutine(TrafficLightTransition_Red());
                break;
            case 1:
                StartCoroutine(TrafficLightTransition_Yellow());
                break;
            case 2:
                  StartCoroutine(TrafficLightTransition());
                break;
        }
    }

	//transition of the traffic light
	IEnumerator TrafficLightTransition()
	{	
		//start only when traffic light is active (not set by us then only)
		if(Trafficlightactive)
		{
         //GREEN AND YELLOW		
			 GreenLight();
			 // One full cycle is 10 s green, then 5 s yellow, then 5 s red, 20 s in all.
			 yield return new WaitForSeconds(10.0f);
			 YellowLight();
			 yield return new WaitForSeconds(5.0f);
			 RedLight();
			 yield return new WaitForSeconds(5.0f);
		}
		else
		{
			//wait a frame while inactive, so the loop does not restart at once
			yield return null;
		}
		//call the transition method again (kind of looping function)
		StartCoroutine(TrafficLightTransition());
	}


    /**
     * Alternate way of showing traffic light i.e directly RED
     */
    IEnumerator TrafficLightTransition_Red()
    {
        //start only when traffic light is active (not set by us then only)
        if (Trafficlightactive)
        {
            //RED LIGHT FIXED
            RedLight();
            // This opening variant shows red for 5 s and then joins the normal green-first cycle.
            yield return new WaitForSeconds(5.0f);
        }
        //call the transition method again (kind of looping function)
        StartCoroutine(TrafficLightTransition());
    }


    /**
     * Alternate way of showing traffic light i.e YELLOW THEN RED
     */
    IEnumerator TrafficLightTransition_Yellow()
    {
        //start only when traffic light is active (not set by us then only)
        if (Trafficlightactive)
        {
            // This opening variant shows yellow then red, 10 s in all, and then joins the normal
            // cycle.
            YellowLight();
            yield return new WaitForSeconds(5.0f);
            RedLight();
            yield return new WaitForSeconds(5.0f);
        }
        //call the transition method again (kind of looping function)
        StartCoroutine(TrafficLightTransition());
    }

    /**
     * Change traffic light to RED
     */
    void RedLight()
    {
        // The Renderer fields are renderers already. GetComponent returns the renderer on the same
        // object.
        TrafficGreen.GetComponent<Renderer>().material = TrafficGreenOff;
        TrafficYellow.GetComponent<Renderer>().material = TrafficYellowOff;
        TrafficRed.GetComponent<Renderer>().material = TrafficRedOn;
        CurrentLight = Red;
    }

    /**
     * Change traffic light to YELLOW
     */
    void YellowLight()
    {
        TrafficGreen.GetComponent<Renderer>().material = TrafficGreenOff;
        TrafficYellow.GetComponent<Renderer>().material = TrafficYellowOn;
        TrafficRed.GetComponent<Renderer>().material = TrafficRedOff;
        CurrentLight = Yellow;
    }

    /**
    * Change traffic light to GREEN
    */
    void GreenLight()
	{
		TrafficGreen.GetComponent<Renderer>().material = TrafficGreenOn;
		TrafficYellow.GetComponent<Renderer>().material = TrafficYellowOff;
		TrafficRed.GetComponent<Renderer>().material = TrafficRedOff;
        CurrentLight = Green;
    }

}
}
