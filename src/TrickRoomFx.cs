using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// The Trick Room box as the clients see it: a floor ring and a ceiling ring of the zone's
    /// radius and height, turning slowly, until the zone runs out.
    /// </summary>
    internal class TrickRoomFx : MonoBehaviour
    {
        private const int Points = 48;
        private static readonly Color Edge = new Color(0.95f, 0.45f, 0.85f, 1f);
        private TrickRoom.Zone zone;
        private LineRenderer floor, ceiling;

        public void Init(TrickRoom.Zone zone)
        {
            this.zone = zone;
            transform.position = zone.Center;
            floor = Ring("floor");
            ceiling = Ring("ceiling");
        }

        private LineRenderer Ring(string name)
        {
            LineRenderer lr = Fx.NewLine(transform, name);
            lr.loop = true;
            lr.positionCount = Points;
            Fx.SetLine(lr, Edge, 0.8f, 0.06f);
            return lr;
        }

        private void Update()
        {
            if (zone == null || Time.time > zone.Until) { Destroy(gameObject); return; }
            float spin = Time.time * 0.3f;
            for (int i = 0; i < Points; i++)
            {
                float a = spin + i / (float)Points * Mathf.PI * 2f;
                Vector3 off = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * zone.Radius;
                floor.SetPosition(i, zone.Center + off + Vector3.up * 0.05f);
                ceiling.SetPosition(i, zone.Center + off + Vector3.up * zone.Height);
            }
        }
    }
}
