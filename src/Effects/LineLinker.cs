using Assets.Scripts.HorseLibs;
using System;
using UnityEngine;

//Draw a line that stretches about to a step being too large

//THIS CURRENTLY ONLY SUPPORTS THE LINK BEING FROM POINT A TO POINT B, NOT POINT A TO LINE SEGMENT AB
namespace Assets.Scripts.Effects
{
public class LineLinker : HorseBehaviour
{
    //How much Perlin noise should be shifted by each frame
    [SerializeField]
    private int subdivisions;
    [SerializeField]
    private float perlinSpeed;
    [SerializeField]
    private float perlinMagnitude;
    [SerializeField]
    private float perlinSeparation;
    [SerializeField]
    private AnimationCurve perlinWeightOverLine;

    [CompRef]
    private LineRenderer lines;

    [SerializeField]
    private Transform startA; //The default transform that points A is linked to
    [SerializeField]
    private Transform starB; //The default transform that point B should link to
    private Func<Vector3> a; //Allow other classes access to swap points at runtime with point to point delegates
    private Func<Vector3> b;
    private Vector3[] positions;
    private float perlin;

    [SerializeField]
    private int lineCount = 1;


    protected override void Awake()
    {
        base.Awake();
        // Both defaults must be set, otherwise nothing is linked until Link is called.
        if (startA != null && starB != null) //Edit link to the points we will be using
        {
            Link(() => startA.position, () => starB.position); //Anonymous functions pointed back to our default points
        }

        // All lines share one renderer as one strip, as in LineBall.
        lines.positionCount = subdivisions * lineCount;
        positions = new Vector3[subdivisions * lineCount];
        perlin = UnityEngine.Random.Range(0, 9999);
    }

    //Bind the two ends of this object to two potentially animated positions
    public void Link(Func<Vector3> newA, Func<Vector3> newB)
    {
        this.a = newA;
        this.b = newB;
        // Update runs straight away so the line takes its new ends in the same frame.
        Update();
    }

    private void Update()
    {
        // Link can be called before Awake allocates positions, so this guards both cases.
        if (a == null || b == null || positions == null)
        {
            return;
        }
        //Just a portal function for the set postions that allows users to link delegates
        Vector3 posA = a() + Vector3.zero; //Doing this to force cast!
        Vector3 posB = b() + Vector3.zero;

        //Increase perlin noise offset
        perlin += perlinSpeed * Time.deltaTime;

        //Set each line
        for(int i = 0; i < lineCount; i++)
        {
            //Set the subdivisions of each line
            for (int j = 0; j < subdivisions; j++)
            {
                //A visual interpolator alogn the line
                float lerp = (float)j / subdivisions;

                //Get a perlin noise offset per line to simulate a wire coming from a particular origin
                float perlinOffset = perlin + i * 100;
                //Generate a sample of perlin noise, and allow it to move with the time
                Vector3 generalMoveout = new Vector3(Mathf.PerlinNoise(0, perlinOffset + lerp * perlinSeparation) - 0.5f,
                    Mathf.PerlinNoise(0, perlinOffset + lerp * perlinSeparation + 1000) - 0.5f,
                    Mathf.PerlinNoise(0, perlinOffset + lerp * perlinSeparation + 2000) - 0.5f) * perlinMagnitude;

                //How far along this vertex we want to use noise to shake it
                float noiseWeight = perlinWeightOverLine.Evaluate(lerp);
                //Scale the offset to the weight of the noise deisred
                Vector3 moveout = Vector3.Lerp(Vector3.zero, generalMoveout, noiseWeight);
                //Put this point between the start and end

                

                positions[j + i * subdivisions] = Vector3.Lerp(posA, posB, lerp) + moveout;
            }
        }

        //Inform the line render of our update
        lines.SetPositions(positions);
    }
}
}
