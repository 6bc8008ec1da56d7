/*
 * Moves or rotates its own transform over time with coroutines. The motion is split into 30 steps
 * per second of requested duration, with an optional delay before it starts.
 */
using System;
using System.Collections;
using UnityEngine;

public class Mover : MonoBehaviour
{
    public void moveObject(float x, float y, float z, float time, float aftertime = 0)
    {
        StartCoroutine(move(x,y,z,time,aftertime));
    }

    public void moveObjectToCordinates(float x, float y, float z, float time, float aftertime = 0)
    {
        // Target coordinates are turned into an offset from the position when the call is made.
        // Another move running at the same time shifts the final position.
        StartCoroutine(move(x-transform.position.x,y-transform.position.y,z-transform.position.z,time,aftertime));
    }

    private IEnumerator move(float x, float y, float z, float time, float aftertime)
    {
        yield return new WaitForSeconds(aftertime);
        // A time of 2 gives 60 steps, each moving one sixtieth of the offset and waiting 2/60 s.
        int steps = (int)Math.Round(time*30f);
        float deltaX = x/steps;
        float deltaY = y/steps;
        float deltaZ = z/steps;
        for(int i = 0; i < steps; i++)
        {
            transform.position = new Vector3(transform.position.x+deltaX, transform.position.y+deltaY, transform.position.z+deltaZ);
            yield return new WaitForSeconds(time/steps);
        }

        yield break;
    }

    public void flipObject(float x, float y, float z, float time, float aftertime = 0)
    {
        StartCoroutine(flip(x,y,z,time,aftertime));
    }

    public void flipObjectToValue(float x, float y, float z, float time, float aftertime = 0)
    {
        // The target angles are subtracted from the current Euler angles. Because Unity may report
        // an equivalent angle in another form, the turn taken can differ from the shortest one.
        StartCoroutine(flip(x-transform.rotation.eulerAngles.x,y-transform.rotation.eulerAngles.y,z-transform.rotation.eulerAngles.z,time,aftertime));
    }

    private IEnumerator flip(float x, float y, float z, float time, float aftertime)
    {
        yield return new WaitForSeconds(aftertime);
        int steps = (int)Math.Round(time*30f);
        float deltaX = x/steps;
        float deltaY = y/steps;
        float deltaZ = z/steps;
        for(int i = 0; i < steps; i++)
        {
            transform.Rotate(deltaX, deltaY, deltaZ);
            yield return new WaitForSeconds(time/steps);
        }

        yield break;
    }
}
