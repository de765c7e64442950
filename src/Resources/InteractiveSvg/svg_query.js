/* A small selector helper for the interactive diagrams: $(selector).find(tag).each(fn) and .text(). */
function $(target) {
  var nodes = typeof target === 'string' ? Array.prototype.slice.call(document.querySelectorAll(target)) : [target];
  return {
    nodes: nodes,
    find: function (selector) {
      var found = [];
      nodes.forEach(function (n) { found = found.concat(Array.prototype.slice.call(n.querySelectorAll(selector))); });
      var result = $(document); result.nodes = found; return Object.assign(result, { each: function (fn) { found.forEach(function (n, i) { fn.call(n, i); }); } });
    },
    each: function (fn) { nodes.forEach(function (n, i) { fn.call(n, i); }); },
    text: function () { return nodes.map(function (n) { return n.textContent; }).join(''); }
  };
}
