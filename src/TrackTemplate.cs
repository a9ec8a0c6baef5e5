/*
 * Loads an SVG-like path from a text resource and draws it as editor gizmos. The file holds one
 * token per line: a command letter on its own line followed by its numbers, one per line. A line
 * starting with a number repeats the previous command. Each draw pass first draws the current
 * path, then reloads it only when the template name, scale or path size key has changed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class TrackTemplate : MonoBehaviour {

    public string template;

    /// <summary>
    /// Key of the last loaded path, built as template_scale_count; an unchanged key skips
    /// reloading.
    /// </summary>
    private string hash = string.Empty;

    public float scale = 1.0f;

    private class svg {
        public char cmd; // M, L, m, l, H, h, V, v, C, c, S, s, Q, q, T, t, A, a
        /// <summary>
        /// Unused trailing entries stay zero; line and move commands fill only the first two.
        /// </summary>
        public float[] coords = new float[6]; // x,y; x1,y1 x2,y2; rx, ry, xrot, laf, sweep,x2,y2; 

        public void Dump() {
            string s = ">" + cmd;
            for (int i = 0; i < coords.Length; ++i) {
                s += coords[i] + ", ";
            }
            Debug.Log(s);
        }
    }

    const char kBadCommand = '?';

    private List<svg> path = new List<svg>();

    void _OnDrawGizmos() {

        Vector3 cur = Vector3.zero;
        Vector3 off = transform.position;

        // Only relative m, l and c are drawn. A curve is shown as a straight red chord to its end
        // point (coords 4 and 5), and every other command is skipped.
        foreach (svg c in path) {

            Vector3 p = new Vector3(c.coords[0], c.coords[1]) * scale;
            Vector3 p1 = new Vector3(c.coords[2], c.coords[3]) * scale;
            Vector3 p2 = new Vector3(c.coords[4], c.coords[5]) * scale;

            switch (c.cmd) {

                case 'm':
                    cur += p;
                    break;

                case 'c':
                    Gizmos.color = Color.red;
                    Gizmos.DrawLine(cur + off, cur + p2 + off);
                    cur += p2;
                    break;

                case 'l':
                    Gizmos.color = Color.yellow;
                    Gizmos.DrawLine(cur + off, cur + p + off);
                    cur += p;
                    break;

                default:
                    break;

            }


        }

        string h = template + "_" + scale + "_" + path.Count;
        if (template == string.Empty || hash == h)
            return;

        TextAsset ta = Resources.Load<TextAsset>("tracks/templates/" + template);
        // A missing resource leaves the key unchanged, so the load is tried again on every pass.
        if (ta == null)
            return;

        hash = h;

        path.Clear();

        string[] list = ta.text.Split(new char[] { '\n' });

        char lastCmd = kBadCommand;

        for (int i = 0; i < list.Length; ++i) {

            string line = list[i].Trim();
            if (line == string.Empty) {
                continue;
            }

            char cmd = kBadCommand;

            // need command or implied command
            char[] commands = new char[]{'m','l','h','v','c','s','q','t','a','z','M','L','H','V','C','S','Q','T','A','Z' };

            // After a command line, i moves to its first number. The cases below read with i++
            // except for the last number, so the loop's own ++i lands on the next token. For an
            // implied command, the current line is itself the first number.
            if (Array.IndexOf(commands, line[0] ) != -1) {
                cmd = line[0];
                // A close-path command has no numbers, so the next line is a command again.
                if (char.ToLower(cmd) != 'z') {
                    ++i;
                }
                lastCmd = cmd;
            } else {
                // is a number?
                char[] nums = new char[] { '-', '1', '2', '3', '4', '5', '6', '7', '8', '9', '0' };
                if (Array.IndexOf(nums, line[0]) == -1) {
                    Debug.Log("??" + line[0]);
                }
                cmd = lastCmd;
            }

            svg segment = new svg();
            segment.cmd = cmd;
            path.Add(segment);

            switch (cmd) {
            case 'C':
            case 'c':
                // InvariantCulture makes '.' the decimal separator in any locale. A non-numeric or
                // missing line throws and ends the pass.
                segment.coords[0] = float.Parse(list[i++].Trim(), CultureInfo.InvariantCulture);
                segment.coords[1] = float.Parse(list[i++].Trim(), CultureInfo.InvariantCulture);
                segment.coords[2] = float.Parse(list[i++].Trim(), CultureInfo.InvariantCulture);
                segment.coords[3] = float.Parse(list[i++].Trim(), CultureInfo.InvariantCulture);
                segment.coords[4] = float.Parse(list[i++].Trim(), CultureInfo.InvariantCulture);
                segment.coords[5] = float.Parse(list[i].Trim(), CultureInfo.InvariantCulture);
                break;

            case 'L':
            case 'l':
                segment.coords[0] = float.Parse(list[i++].Trim(), CultureInfo.InvariantCulture);
                segment.coords[1] = float.Parse(list[i].Trim(), CultureInfo.InvariantCulture);
                break;

            case 'M':
            case 'm':
                segment.coords[0] = float.Parse(list[i++].Trim(), CultureInfo.InvariantCulture);
                segment.coords[1] = float.Parse(list[i].Trim(), CultureInfo.InvariantCulture);
                break;

            // Any command other than C, L or M, either case, is logged and keeps all-zero
            // coordinates.
            default:
                Debug.Log("unhandled " + cmd);
                break;
            
        }

        }

        // The key records the parsed path, so the next pass does not load it again.
        hash = template + "_" + scale + "_" + path.Count;

        // adjust z so it renders on top of polygon meshes
        Vector3 cp = gameObject.transform.position;
        // Each reload toggles z between 0 and 1; any other nonzero z becomes 0.
        cp.z = cp.z == 0 ? 1 : 0;
        gameObject.transform.position = cp;


    }

    void OnDrawGizmos() {
        _OnDrawGizmos();
    }

    void OnDrawGizmosSelected() {
        _OnDrawGizmos();
    }
}
