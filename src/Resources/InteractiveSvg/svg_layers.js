/* Shows or hides a diagram layer: svgToggleLayer('layerId'). */
function svgToggleLayer(id) {
  var layer = document.getElementById(id);
  if (layer) { layer.style.display = layer.style.display === 'none' ? '' : 'none'; }
}
