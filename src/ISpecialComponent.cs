/*
 * Contract for a special ability that is triggered with two axis values.
 */
using UnityEngine;

public interface ISpecialComponent {
    void Use(float xAxis, float yAxis);
}
