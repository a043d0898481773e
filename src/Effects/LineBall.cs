using Assets.Scripts.HorseLibs;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Effects
{
public class LineBall : HorseBehaviour
{
    //A visual representation of our ball
    [CompRef]
    private LineRenderer lines;


    //Inner ends of our wire
    private Vector3[] positions;
    //The points on the cone where the wire should end
    private Vector3[] ballPoints;
    //How much to shift the perlin noise by each frame
    private float perlin;

    public float RadiusMin;
    public float RadiusMax;
    public float LiveRadiusMultiplier;

    public int Subdivisions; //Number of times to subdivide lineRenderer to add perlin noise to
    public int LineCount;   //Number of line renderers

    public float PerlinSpeed;     //How fast to move across noise
    public float PerlinMagnitude; //How far to allow perlin noise to go
    public float PerlinSeparation;//A multiplier to moving along the line by progress
    public AnimationCurve PerlinWeightOverLine; //The weight of the perlin noise over the line

    protected override void Awake()
    {
        base.Awake();
        //Assign line resources
        lines.positionCount = Subdivisions * LineCount;
        positions = new Vector3[Subdivisions * LineCount];
        // A random start keeps separate balls from moving in step.
        perlin = Random.Range(0, 9999);

        //Store our ball points the wire will track towards
        ballPoints = new Vector3[LineCount];
        // ballPoints must be allocated before this call, since it fills every slot up to
        // LineCount.
        RandomizeBall();
    }

    //Randomize the positions of our viscle points inside our sphere
    public void RandomizeBall()
    {
        //Pick random positions in the sphere, these will be where our wires attach to, but for disconnected wires, they are where they stretch to
        for (int i = 0; i < LineCount; i++)
        {
            // Each point lies within radius of the centre, not on the surface, because
            // insideUnitSphere can be shorter than 1.
            float radius = Random.Range(RadiusMin, RadiusMax);
            ballPoints[i] = Random.insideUnitSphere * radius;
        }
    }

    //Update the look
    private void Update()
    {
        // Update can run before Awake has allocated the arrays; this guards against that.
        if (positions == null)
        {
            return;
        }

        perlin += PerlinSpeed * Time.deltaTime;

        //For each wire
       for(int i =0; i < LineCount; i++)
        {
            //Get where we want line to go
            Vector3 target = ballPoints[i] * LiveRadiusMultiplier;

            for (int j = 0; j < Subdivisions; j++)
            {
                //Get the index of the subdivision as a value between 0 and 1, for line based progress information
                float indexOverCount = (float)j / Subdivisions;

                //Offset our perlin noise index by the index of our line in the currently visible set of lines
                //The noise is shifted by a larger amount because we don't want to see the same randomly generated lines between wires
                float perlinOffset = perlin + i * 1000;

                //Get a value that moves smoothly towards the ball and end of the line
                //Pick a perlin noise value offset by our position along the line
                Vector3 moveout = new Vector3(
                    Mathf.PerlinNoise(0, perlinOffset + indexOverCount * PerlinSeparation ) - 0.5f,
                    Mathf.PerlinNoise(0, perlinOffset + indexOverCount * PerlinSeparation + 1000) - 0.5f,
                    Mathf.PerlinNoise(0, perlinOffset + indexOverCount * PerlinSeparation + 2000) - 0.5f
                ) * PerlinMagnitude;

                //How far along this vertex we want to use noise to shake it
                float noiseWeight = PerlinWeightOverLine.Evaluate(indexOverCount);
                //Scale the offset to the weight of the noise deisred
                moveout = Vector3.Lerp(Vector3.zero, moveout, noiseWeight);
                //Put this point between the start and end
                positions[j + i * Subdivisions] = Vector3.Lerp(Vector3.zero, target, indexOverCount) + moveout;
            }
        }
        

        //Assign lines
        lines.SetPositions(positions);
    }
}
}
