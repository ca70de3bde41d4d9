/*
 * Derives from T6Gizmo without adding any members.
 */
using UnityEngine;

public class T6Socket : T6Gizmo
{
    
}
