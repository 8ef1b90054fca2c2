/*
 * Plays a burst of bean sprites that pop out from a point and then fly to a fixed position. Play
 * sizes the burst by the amount harvested and starts one coroutine per sprite through the single
 * instance, which Awake registers after hiding every sprite. Each coroutine waits its own start
 * delay, flies outward while growing, pauses, then moves in a straight line to the target and
 * hides the sprite.
 */
using UnityEngine;
using System.Collections;

public class BeanzHarvestAnimation : MonoBehaviour {

    public Transform[] beanz;

    private static BeanzHarvestAnimation ins;
    
    void Awake() {
        ins = this;
        for (int i = 0; i < beanz.Length; i++) {
            beanz[i].gameObject.active = false;
        }
    }

    public static void Play(Vector3 start, int numBeanz) {
        if (numBeanz == 0) {
            return;
        }
        // One sprite per ten beanz, at least one and at most beanz.Length. For example, 35 gives 3
        // sprites, 5 gives 1, and 500 with 8 sprites gives 8.
        int barrageSize = Mathf.Max(1, Mathf.Min(ins.beanz.Length, numBeanz / 10));
        for (int i = 0; i < barrageSize; i++) {
            ins.StartCoroutine(
                ins._play(
                    ins.beanz[i],
                    start,
                    new Vector3(Random.value - 0.5f, Random.value - 0.5f),
                    0.1f * i
                )
            );
        }
    }


    IEnumerator _play(Transform bean, Vector3 start, Vector3 direction, float startDelay) {

        start.z = -10;
        direction.Normalize();
        yield return new WaitForSeconds(startDelay);

        bean.position = start;
        bean.localScale = Vector3.zero;
        bean.gameObject.active = true;

        float progress = 0;
        float duration = 0.25f;
        float speed = 50f;

        // FLY!
        while (progress < 1) {
            bean.Translate(direction * speed * Time.deltaTime);
            bean.localScale = Vector3.one * progress;
            yield return null;
            progress += Time.deltaTime / duration;
        }

        bean.localScale = Vector3.one;

        // The pause grows with the size of the sprite pool: 8 sprites give a 0.4 second wait.
        yield return new WaitForSeconds(beanz.Length * 0.05f);

        Vector3 target = new Vector3(18f, -92.5f, -10);
        start = bean.position;
        progress = 0;
        duration = 0.25f;

        // FLY!
        while (progress < 1) {
            yield return null;
            progress += Time.deltaTime / duration;
            bean.position = start * (1 - progress) + target * progress;
        }

        bean.gameObject.active = false;
    }
}
