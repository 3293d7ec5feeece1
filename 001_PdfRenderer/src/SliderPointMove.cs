/*
 * Animates a three-dot loading indicator on the bottom-panel slider: every half second while the
 * slider is active the next dot is shown, and once all three are on they are hidden and the cycle
 * restarts from the first.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderPointMove : MonoBehaviour
{

    public GameObject Slider;

    public GameObject[] Points = new GameObject[3];

    public int index;
    private float timer;
    // Use this for initialization
    private void Awake()
    {
        Slider = GameObject.FindGameObjectWithTag("UI").transform.Find("Panel/MainPage/BottomPanel/Slider").gameObject;
        Points[0] = Slider.transform.Find("point").gameObject;
        Points[1] = Slider.transform.Find("point1").gameObject;
        Points[2] = Slider.transform.Find("point2").gameObject;

    }
    void Start()
    {
        for (int i = 1; i < Points.Length; i++)
        {
            Points[i].SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Slider.activeInHierarchy)
        {
            timer += Time.deltaTime;
            // Example: dot 0 shows on enable, dot 1 at 0.5 s, dot 2 at 1.0 s, and at 1.5 s index
            // reaches 3, so all are hidden and dot 0 shows again.
            if (timer >= 0.5f)
            {
                index++;
                if (index >= Points.Length)
                {
                    for (int i = 0; i < Points.Length; i++)
                    {
                        Points[i].SetActive(false);
                    }
                    index = 0;
                }
                Points[index].SetActive(true);
                timer = 0;
            }
        }

    }
    /// <summary>
    /// Awake fills Points before OnEnable first runs; each enable restarts the cycle from dot 0
    /// with a fresh timer.
    /// </summary>
    private void OnEnable()
    {
        for (int i = 0; i < Points.Length; i++)
        {
            Points[i].SetActive(false);
        }
        Points[0].SetActive(true);
        index = 0;
        timer = 0;
    }
    private void OnDisable()
    {
        index = 0;
        timer = 0;
    }
}
